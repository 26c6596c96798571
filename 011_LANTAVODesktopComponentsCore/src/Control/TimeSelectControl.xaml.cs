/*
 * Edits a time of day through three two-digit text boxes for hours, minutes and seconds, and their
 * text is the only store of the time: DateTimeValue and TimeSpanValue parse it on read and
 * reformat it on write. Input is filtered in layers. Typed and pasted text must be ASCII digits,
 * key release clamps out-of-range values, and arrow keys, the mouse wheel and the up and down
 * buttons step whichever box has focus, wrapping around at the ends. Focusing or clicking a box
 * selects all of it, so the next digit replaces it. When a box loses focus, the parsed time is
 * pushed into the bindable TimeSpanValue property and TimeValueChanged is raised.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// 时间选择器
    /// </summary>
    public partial class TimeSelectControl : UserControl
    {
        private const string TIME_FORMAT = "HH:mm:ss";
        /// <summary>
        /// Matches one or more ASCII digits and nothing else; an empty string does not match, so an
        /// empty paste is refused.
        /// </summary>
        private static readonly Regex _regex = new Regex("^[0-9]+$");
        /// <summary>
        /// Serves both as the numeric format that pads a value to two digits, so 7 becomes "07",
        /// and as the literal text of a zeroed field.
        /// </summary>
        private const string ZERO_STRING = "00";

        public TimeSelectControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty DateTimeValueProperty =
            DependencyProperty.Register("DateTimeValue", typeof(DateTime?), typeof(TimeSelectControl),
                                        new PropertyMetadata(null));

        /// <summary>
        /// Bindable form of the time. Outside changes reach the text boxes through
        /// OnTimeSpanValueChanged, and the control writes back with SetCurrentValue, which leaves
        /// any binding in place.
        /// </summary>
        public static readonly DependencyProperty TimeSpanValueProperty =
            DependencyProperty.Register("TimeSpanValue", typeof(TimeSpan?), typeof(TimeSelectControl),
                                        new PropertyMetadata(null, OnTimeSpanValueChanged));

        /// <summary>
        /// Copies an externally set value into the text boxes. A null new value is ignored and the
        /// boxes keep their text. The inequality test ends the round trip when the value came from
        /// the control itself, since the TimeSpanValue setter calls SetCurrentValue again.
        /// </summary>
        private static void OnTimeSpanValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (TimeSelectControl)d;
            var value = e.NewValue as TimeSpan?;
            if (value.HasValue && value.Value != control.TimeSpanValue)
            {
                control.TimeSpanValue = value.Value;
            }
        }

        /// <summary>
        /// 控件的时间数值发生变化后出发
        /// </summary>
        public event EventHandler<TimeChangedEventArgs> TimeValueChanged;

        /// <summary>
        /// 控件的时间的真实值
        /// </summary>
        public DateTime DateTimeValue
        {
            get
            {
                // Blank or unparseable parts count as zero.
                string hours = txtHours.Text;
                string mins = txtMinutes.Text;
                string secs = txtSeconds.Text;
                int hourValue;
                if (string.IsNullOrWhiteSpace(hours) || !int.TryParse(hours, out hourValue))
                {
                    hourValue = 0;
                }
                int minuteValue;
                if (string.IsNullOrWhiteSpace(mins) || !int.TryParse(mins, out minuteValue))
                {
                    minuteValue = 0;
                }
                int secondValue;
                if (string.IsNullOrWhiteSpace(secs) || !int.TryParse(secs, out secondValue))
                {
                    secondValue = 0;
                }


                // The parts are added to DateTime.MinValue rather than passed to a constructor, so
                // out-of-range text carries over instead of throwing: hours "24" with minutes "05"
                // gives the second day at 00:05:00.
                DateTime dt = DateTime.MinValue;
                dt = dt.AddHours(hourValue);
                dt = dt.AddMinutes(minuteValue);
                dt = dt.AddSeconds(secondValue);
                return dt;
            }
            set
            {
                // Only the time of day is shown; the date part of value is dropped.
                txtHours.Text = value.Hour.ToString(ZERO_STRING, CultureInfo.InvariantCulture);
                txtMinutes.Text = value.Minute.ToString(ZERO_STRING, CultureInfo.InvariantCulture);
                txtSeconds.Text = value.Second.ToString(ZERO_STRING, CultureInfo.InvariantCulture);
            }
        }

        public TimeSpan TimeSpanValue
        {
            get
            {
                // Keeping only hour, minute and second loses any day carried over, so an hours box
                // reading "24" with minutes "05" yields 00:05:00.
                var time = DateTimeValue;
                return new TimeSpan(time.Hour, time.Minute, time.Second);
            }
            set
            {
                // Only the Hours, Minutes and Seconds components are used, so days and fractions
                // are dropped: 1.02:03:04.5 shows as 02:03:04.
                var time = DateTime.MinValue;
                time = time.AddHours(value.Hours);
                time = time.AddMinutes(value.Minutes);
                time = time.AddSeconds(value.Seconds);
                DateTimeValue = time;
                // Stores the value as given, not the truncated one shown, and keeps any binding on
                // the property in place.
                SetCurrentValue(TimeSpanValueProperty, (TimeSpan?)value);
            }
        }

        /// <summary>
        /// Steps down whichever box has keyboard focus. With no box focused, GetControlWithFocus
        /// returns an unnamed box, no branch matches and nothing changes. The event arguments are
        /// never read, which lets the key and wheel handlers pass null.
        /// </summary>
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            string controlName = GetControlWithFocus().Name;
            if ("txtHours".Equals(controlName))
            {
                ChangeHours(false);
            }
            else if ("txtMinutes".Equals(controlName))
            {
                ChangeMinutesOrSeconds(false, txtMinutes);
            }
            else if ("txtSeconds".Equals(controlName))
            {
                ChangeMinutesOrSeconds(false, txtSeconds);
            }
        }

        /// <summary>
        /// Counterpart of btnDown_Click that steps the focused box up.
        /// </summary>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            string controlName = GetControlWithFocus().Name;
            if ("txtHours".Equals(controlName))
            {
                ChangeHours(true);
            }
            else if ("txtMinutes".Equals(controlName))
            {
                ChangeMinutesOrSeconds(true, txtMinutes);
            }
            else if ("txtSeconds".Equals(controlName))
            {
                ChangeMinutesOrSeconds(true, txtSeconds);
            }
        }

        private void txtAmPm_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Swallows every typed character, so the box wired to this handler cannot be edited by
            // typing.
            e.Handled = true;
        }

        private void txt_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox txtb = sender as TextBox;
            if (txtb == null)
            {

                return;
            }
            // Selecting all on focus makes the next typed digit replace the whole field instead of
            // being inserted.
            txtb.SelectAll();
        }

        private void txt_GotMouseCapture(object sender, MouseEventArgs e)
        {
            TextBox txtb = sender as TextBox;
            if (txtb == null)
            {

                return;
            }
            // Does the same on mouse capture, which covers clicks into a box.
            txtb.SelectAll();
        }

        /// <summary>
        /// Runs on key up, so holding an arrow key steps once per release rather than repeating.
        /// </summary>
        private void txt_KeyUp(object sender, KeyEventArgs e)
        {
            if (Key.Up.Equals(e.Key))
            {
                btnUp_Click(this, null);
            }
            else if (Key.Down.Equals(e.Key))
            {
                btnDown_Click(this, null);
            }
        }

        private void txt_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A zero delta counts as down.
            if (e.Delta > 0)
            {
                btnUp_Click(this, null);
            }
            else
            {
                btnDown_Click(this, null);
            }
        }

        /// <summary>
        /// Checks the box after each key release and clamps out-of-range values. Hours up to 24
        /// pass here, while minutes and seconds stop at 59.
        /// </summary>
        private void txt_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            var txtb = (TextBox)sender;
            // char.IsNumber accepts any Unicode numeric character and is true for empty text; text
            // with any other character ends the check unchanged.
            if (!txtb.Text.All(char.IsNumber))
            {
                e.Handled = true;
                return;
            }
            int value;
            // A failed parse leaves value at zero, which is within every limit.
            int.TryParse(txtb.Text, out value);
            if ("txtHours".Equals(txtb.Name) && value > 24)
            {
                EnforceLimits(e, txtb);
            }
            else if ("txtMinutes".Equals(txtb.Name) && value > 59)
            {
                EnforceLimits(e, txtb);
            }
            else if ("txtSeconds".Equals(txtb.Name) && value > 59)
            {

                EnforceLimits(e, txtb);
            }
        }

        /// <summary>
        /// Lets a paste through only when it carries string data made entirely of ASCII digits.
        /// Anything else, including non-text data or an empty string, cancels the paste. Length is
        /// not checked here; an out-of-range result is caught on key release.
        /// </summary>
        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));
                if (IsTextAllowed(text))
                {
                    return;
                }
            }
            e.CancelCommand();
        }

        private void PreviewTextInputHandler(object sender, TextCompositionEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                // Only the typed characters are checked, not the resulting value, so text such as
                // "75" reaches txt_PreviewKeyUp for clamping.
                e.Handled = !IsTextAllowed(e.Text);
            }
        }

        private static bool IsTextAllowed(string text)
        {
            return _regex.IsMatch(text);
        }

        /// <summary>
        /// Steps hours with wrap-around: 23 up gives 00 and 00 down gives 23. Unparseable text
        /// starts from zero, so a blank box steps up to 01.
        /// </summary>
        private void ChangeHours(bool isUp)
        {
            int value;
            int.TryParse(txtHours.Text, out value);
            if (isUp)
            {
                value++;
                if (value == 24)
                {
                    value = 0;
                }
            }
            else
            {
                value--;
                if (value < 0)
                {
                    value = 23;
                }
            }
            txtHours.Text = value.ToString(ZERO_STRING, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Steps the passed box over 0 to 59 the same way: 59 up gives 00 and 00 down gives 59.
        /// </summary>
        private void ChangeMinutesOrSeconds(bool isUp, TextBox textBox)
        {
            int value;
            int.TryParse(textBox.Text, out value);
            if (isUp)
            {
                value++;
                if (value == 60)
                {
                    value = 0;
                }
            }

            else
            {
                value--;
                if (value == -1)
                {
                    value = 59;
                }
            }
            textBox.Text = value.ToString(ZERO_STRING, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Repairs an out-of-range value using the digit key just released. Every occurrence of
        /// that digit is removed and the rest is kept, so minutes "75" after typing 5 become "07".
        /// For "66" after typing 6 nothing is left, so the digit itself is kept as "06".
        /// </summary>
        private static void EnforceLimits(KeyEventArgs e, TextBox textBox, int defaultValue = 0)
        {
            var valStr = GetEnteredValue(e.Key);
            // A non-digit key, such as the V of Ctrl+V after pasting "99" into minutes, resets the
            // box to defaultValue, which every caller leaves at zero.
            if (string.IsNullOrEmpty(valStr))
            {
                textBox.Text = defaultValue.ToString(ZERO_STRING, CultureInfo.InvariantCulture);
                e.Handled = true;
                return;
            }
            var curValStr = textBox.Text.Replace(valStr, "");
            if (string.IsNullOrEmpty(curValStr))
            {
                curValStr = valStr;
            }

            if (curValStr.Length == 1)
            {
                curValStr = "0" + curValStr;
            }
            textBox.Text = curValStr;
            e.Handled = true;
        }

        /// <summary>
        /// Returns the focused box, or a new unattached TextBox whose Name is empty, so callers can
        /// read Name without a null check and match no branch.
        /// </summary>
        private TextBox GetControlWithFocus()
        {
            var txt = new TextBox();
            if (txtHours.IsFocused)
            {
                txt = txtHours;
            }
            else if (txtMinutes.IsFocused)
            {
                txt = txtMinutes;
            }
            else if (txtSeconds.IsFocused)
            {
                txt = txtSeconds;
            }
            return txt;
        }

        /// <summary>
        /// Maps top-row and numeric keypad digit keys to their digit string; any other key yields
        /// an empty string.
        /// </summary>
        private static string GetEnteredValue(Key key)
        {
            var valStr = string.Empty;

            switch (key)
            {
                case Key.D0:
                case Key.NumPad0:
                    valStr = "0";
                    break;
                case Key.D1:
                case Key.NumPad1:
                    valStr = "1";
                    break;
                case Key.D2:
                case Key.NumPad2:
                    valStr = "2";
                    break;
                case Key.D3:
                case Key.NumPad3:
                    valStr = "3";
                    break;
                case Key.D4:
                case Key.NumPad4:
                    valStr = "4";
                    break;
                case Key.D5:
                case Key.NumPad5:
                    valStr = "5";
                    break;
                case Key.D6:
                case Key.NumPad6:
                    valStr = "6";
                    break;
                case Key.D7:
                case Key.NumPad7:
                    valStr = "7";
                    break;
                case Key.D8:
                case Key.NumPad8:
                    valStr = "8";
                    break;
                case Key.D9:
                case Key.NumPad9:
                    valStr = "9";
                    break;
                default:
                    break;
            }
            return valStr;
        }

        /// <summary>
        /// Zeroes the boxes only; TimeSpanValueProperty and TimeValueChanged are not updated until
        /// a box loses focus.
        /// </summary>
        public void ClearTime()
        {
            txtHours.Text = ZERO_STRING;
            txtMinutes.Text = ZERO_STRING;
            txtSeconds.Text = ZERO_STRING;
        }

        /// <summary>
        /// On the first click into an unfocused box, focuses it and marks the click handled, so the
        /// text box does not place the caret over the select-all from txt_GotKeyboardFocus. Later
        /// clicks in a focused box pass through normally.
        /// </summary>
        private void txt_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A hit element that is not a UIElement leaves dep null, and the click is left alone.
            DependencyObject dep = e.OriginalSource as UIElement;

            // Walks up the visual tree from whatever inner element was hit to the TextBox that
            // holds it.
            while (dep != null && dep is TextBox == false)
            {
                dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
            }

            if (dep != null)
            {
                TextBox txt = (TextBox)dep;

                if (txt.IsKeyboardFocusWithin == false)
                {
                    txt.Focus();
                    e.Handled = true;
                }
            }
        }

        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            if (txt == null)
            {
                return;
            }
            // Blank text is restored to "00", so a field does not stay empty after editing.
            if (string.IsNullOrWhiteSpace(txt.Text))
            {
                txt.Text = ZERO_STRING;
            }
            // The change callback then finds that the boxes already match the pushed value and
            // returns.
            SetCurrentValue(TimeSpanValueProperty, (TimeSpan?)TimeSpanValue);
            if (TimeValueChanged != null)
            {
                // Receives only the text of the box that lost focus, not the full time, and is
                // raised on every focus loss, changed or not.
                TimeValueChanged(this, new TimeChangedEventArgs(txt.Text));
            }
        }
    }
}
