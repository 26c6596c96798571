/*
 * Lets the user pick a start and an end date-time, each side pairing a date text box, a Calendar
 * and a time control, and composes StartDateTime and EndDateTime from them. Typed dates are
 * filtered to digits and hyphens and parsed into the calendar on lost focus, while calendar
 * selections are written back as yyyy-MM-dd. Each calendar's selection blacks out the other's
 * impossible days. Date and time changes end in CheckAndFixDateTimeValue, which copies a time
 * across when start would be later than end.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.RestfulService;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace LANTAVO.Desktop.Components.Core.Control
{
  public partial class BetweenDateTimeSelectControl : UserControl
  {
    #region Fields

    private const string DATE_FORMAT = "yyyy-MM-dd";
    /// <summary>
    /// Last accepted date for each side, restored into the text box when new text fails to parse or
    /// falls on a blacked-out day.
    /// </summary>
    private DateTime? _startDateValue = null;
    private DateTime? _endDateValue = null;
    /// <summary>
    /// Index of the previous click in a date box; clicking that index again does nothing until lost
    /// focus resets it to -1. Because it starts at 0, a first click on index 0 is ignored.
    /// </summary>
    private int _lastDateIndex = 0;
    private EsCloudDateTimeService _esCloudDateTimeService;

    /// <summary>
    /// Needs at least one character, so an empty string is rejected too.
    /// </summary>
    private static readonly Regex _regex = new Regex("^[0-9-]+$"); //regex that matches allowed text

    #endregion

    #region DependencyProperty

    public static readonly DependencyProperty StartDateTimeProperty = DependencyProperty.Register("StartDateTime", typeof(DateTime?), typeof(BetweenDateTimeSelectControl), new PropertyMetadata(null));

    public static readonly DependencyProperty EndDateTimeProperty = DependencyProperty.Register("EndDateTime", typeof(DateTime?), typeof(BetweenDateTimeSelectControl), new PropertyMetadata(null));

    #endregion

    #region Constructor

    public BetweenDateTimeSelectControl()
    {
      this.InitializeComponent();
      this._esCloudDateTimeService = EsCloudDateTimeService.Instence();
    }

    #endregion

    #region Property

    public DateTime? StartDateTime
    {
      // The result is the selected date plus the time control's Ticks as an offset. With no date
      // it is null if the time is still DateTime.MinValue, otherwise today plus the time. A time
      // of 08:30 on the zero day adds 8.5 hours to the chosen date's midnight.
      get
      {
        DateTime? date = cnrStart.SelectedDate;
        DateTime time = tscStartTime.DateTimeValue;
        if (date != null)
        {
          return date.Value.AddTicks(time.Ticks);
        }
        if (time.Ticks == DateTime.MinValue.Ticks)
        {
          return null;
        }
        return GetTodayValue().AddTicks(time.Ticks);
      }
      set
      {
        // DateTime.MinValue is the time control's empty marker that the getter checks.
        if (value == null)
        {
          cnrStart.SelectedDate = value;
          tscStartTime.DateTimeValue = DateTime.MinValue;
          return;
        }
        DateTime dt = value.Value;
        cnrStart.SelectedDate = dt.Date;
        tscStartTime.DateTimeValue = dt;
      }
    }

    public DateTime? EndDateTime
    {
      get
      {
        DateTime? date = cnrEnd.SelectedDate;
        DateTime time = tscEndTime.DateTimeValue;
        if (date != null)
        {
          return date.Value.AddTicks(time.Ticks);
        }
        if (time.Ticks == DateTime.MinValue.Ticks)
        {
          return null;
        }
        return GetTodayValue().AddTicks(time.Ticks);
      }
      set
      {
        if (value == null)
        {
          cnrEnd.SelectedDate = value;
          tscEndTime.DateTimeValue = DateTime.MinValue;
          return;
        }
        DateTime dt = value.Value;
        cnrEnd.SelectedDate = dt.Date;
        tscEndTime.DateTimeValue = dt;
      }
    }

    #endregion

    #region Event

    /// <summary>
    /// Every today default in this control comes from the date part of the service's LocalNow.
    /// </summary>
    private DateTime GetTodayValue()
    {
      return _esCloudDateTimeService.LocalNow.Date;
    }

    /// <summary>
    /// Selects the hyphen-delimited segment under the click. For yyyy-MM-dd text, a click at index
    /// 6 walks back to 5 because index 4 is a hyphen, and stays at 6 because index 7 is a hyphen.
    /// That gives SelectionStart 5 and SelectionLength 2, the month. Clicks on a hyphen or on the
    /// last clicked index do nothing.
    /// </summary>
    private void SelectCurrentDatePartValue(object sender, MouseButtonEventArgs e)
    {
      var textBox = sender as TextBox;
      if (textBox == null)
      {
        return;
      }

      string date = textBox.Text;
      if (string.IsNullOrWhiteSpace(date))
      {
        return;
      }

      int clickIndex = textBox.GetCharacterIndexFromPoint(Mouse.GetPosition(textBox), true);
      if (clickIndex < 0)
      {
        return;
      }
      int dateLength = date.Length;
      if (clickIndex >= dateLength)
      {
        return;
      }
      char currentChar = date[clickIndex];
      if (IsSplitChar(currentChar) || clickIndex == _lastDateIndex)
      {
        return;
      }

      // Walks left to index 0 or to a hyphen, then steps back right so the selection starts after
      // the hyphen.
      int startPosition = clickIndex;
      int i = clickIndex;
      while (true)
      {
        if (startPosition == 0)
        {
          break;
        }
        startPosition--;
        if (startPosition > 0)
        {
          if (!IsSplitChar(date[startPosition]))
          {
            continue;
          }
          startPosition++;
        }
        break;
      }
      while (true)
      {
        if (i == dateLength)
        {
          break;
        }

        i++;
        if (i < dateLength)
        {
          if (!IsSplitChar(date[i]))
          {
            continue;
          }
          i--;
        }
        break;
      }
      textBox.SelectionStart = startPosition;
      textBox.SelectionLength = (i - startPosition) + 1;
      _lastDateIndex = clickIndex;
    }

    private bool IsSplitChar(char currentChar)
    {
      return '-'.Equals(currentChar);
    }

    /// <summary>
    ///   Use the DataObject.Pasting Handler 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name = "e"></param>
    private void PastingHandler(object sender, DataObjectPastingEventArgs e)
    {
      // Lets a paste through only if it carries string data made of digits and hyphens; non-text
      // or empty data cancels it.
      if (e.DataObject.GetDataPresent(typeof(string)))
      {
        var text = (string)e.DataObject.GetData(typeof(string));
        if (IsTextAllowed(text))
        {
          return;
        }
      }
      e.CancelCommand();
    }

    private void PreviewTextInputHandler(object sender, TextCompositionEventArgs e)
    {
      if (sender is TextBox)
      {
        e.Handled = !IsTextAllowed(e.Text);
      }
    }

    private static bool IsTextAllowed(string text)
    {
      return _regex.IsMatch(text);
    }

    private void txtStartDate_LostFocus(object sender, RoutedEventArgs e)
    {
      TextBoxTextToCalendar(this.txtStartDate, cnrStart, ref _startDateValue);
      this._lastDateIndex = -1;
    }

    /// <summary>
    /// Blank text clears the stored date and the selection and shows today's month. Parseable text
    /// on a day that isn't blacked out is stored and selected. Anything else reverts the text to
    /// the stored date in yyyy-MM-dd, or to empty if none is stored.
    /// </summary>
    private void TextBoxTextToCalendar(TextBox textBox, Calendar calender, ref DateTime? dateValue)
    {
      var text = textBox.Text;
      if (string.IsNullOrWhiteSpace(text))
      {
        dateValue = null;
        calender.SelectedDate = null;
        calender.DisplayDate = GetTodayValue();
      }
      else
      {
        DateTime dt;
        // TryParse uses the current culture; the blackout check stops a start after the chosen end
        // and an end before the chosen start.
        if (DateTime.TryParse(text, out dt) && !calender.BlackoutDates.Contains(dt))
        {
          dateValue = dt;
          calender.SelectedDate = dt;
          calender.DisplayDate = dt;
        }
        else
        {
          if (dateValue == null)
          {
            textBox.Text = string.Empty;
          }
          else
          {
            textBox.Text = dateValue.Value.ToString(DATE_FORMAT);
          }
        }
      }
    }

    /// <summary>
    /// Rebuilds the end calendar's blackouts so every day before the new start is unselectable;
    /// clearing the start leaves the end calendar without blackouts.
    /// </summary>
    private void cnrStart_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
    {
      this.CalenderSelectedDateToTextBox(cnrStart, txtStartDate, ref _startDateValue);
      var dt = cnrStart.SelectedDate;
      cnrEnd.BlackoutDates.Clear();
      if (dt != null)
      {
        DateTime max = DateTime.MinValue;
        DateTime oClickDate = dt.Value;
        // AddDays(-1) on DateTime.MinValue's date is out of range, so in that case only that
        // single day is blacked out.
        DateTime oEnd = (oClickDate.Date == max.Date) ? max : oClickDate.Date.AddDays(-1);
        cnrEnd.BlackoutDates.Add(new CalendarDateRange(max, oEnd));
        CheckAndFixDateTimeValue(sender);
      }
    }

    /// <summary>
    /// Writes the date as yyyy-MM-dd and records it as the last accepted value; a cleared calendar
    /// empties the text but keeps the stored value.
    /// </summary>
    private void CalenderSelectedDateToTextBox(Calendar calender, TextBox textBox, ref DateTime? dateValue)
    {
      var dt = calender.SelectedDate;
      if (dt == null)
      {
        textBox.Text = string.Empty;
      }
      else
      {
        DateTime selectedDate = dt.Value;
        dateValue = selectedDate;
        textBox.Text = selectedDate.ToString(DATE_FORMAT);
      }
    }

    /// <summary>
    /// Mirror of the start handler: days after the new end are blacked out on the start calendar,
    /// and AddDays(1) is avoided on DateTime.MaxValue's date.
    /// </summary>
    private void cnrEnd_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
    {
      this.CalenderSelectedDateToTextBox(cnrEnd, txtEndDate, ref _endDateValue);
      var dt = cnrEnd.SelectedDate;
      cnrStart.BlackoutDates.Clear();
      if (dt != null)
      {
        DateTime max = DateTime.MaxValue;
        DateTime oClickDate = dt.Value;
        DateTime oStart = (oClickDate.Date == max.Date) ? max : oClickDate.Date.AddDays(1);
        cnrStart.BlackoutDates.Add(new CalendarDateRange(oStart, max));
        CheckAndFixDateTimeValue(sender);
      }
    }

    private void txtEndDate_LostFocus(object sender, RoutedEventArgs e)
    {
      TextBoxTextToCalendar(this.txtEndDate, cnrEnd, ref _endDateValue);
      this._lastDateIndex = -1;
    }

    public void ClearAllDateTime()
    {
      DateTime dtToday = GetTodayValue();
      this.ClearBlackoutDates();
      cnrStart.SelectedDate = null;
      cnrStart.DisplayDate = dtToday;
      cnrEnd.SelectedDate = null;
      cnrEnd.DisplayDate = dtToday;
      tscStartTime.ClearTime();
      tscEndTime.ClearTime();
    }

    public void ClearBlackoutDates()
    {
      cnrStart.BlackoutDates.Clear();
      cnrEnd.BlackoutDates.Clear();
    }

    /// <summary>
    /// Only the two calendars get the language, which sets how they render month and day names; a
    /// null key is ignored.
    /// </summary>
    public void SetLanguage(string languageKey)
    {
      if (languageKey == null)
      {
        return;
      }
      XmlLanguage language = System.Windows.Markup.XmlLanguage.GetLanguage(languageKey);
      cnrStart.Language = language;
      cnrEnd.Language = language;
    }

    /// <summary>
    /// A Calendar keeps mouse capture after a day or month click, which swallows the next click
    /// elsewhere; releasing it lets that click reach its target.
    /// </summary>
    private void Calendar_GotMouseCapture(object sender, MouseEventArgs e)
    {
      if (e.OriginalSource is CalendarDayButton || e.OriginalSource is CalendarItem)
      {
        var resource = (System.Windows.UIElement)e.OriginalSource;
        {
          resource.ReleaseMouseCapture();
        }
      }
    }

    /// <summary>
    /// Runs only for a time other than blank, 0 or 00. If neither calendar has a date, the time is
    /// copied to the other time control and both calendars select today. If only one calendar has a
    /// date, the side whose time changed takes that date when its own is missing. The order check
    /// runs in every case.
    /// </summary>
    private void tsc_TimeValueChanged(object sender, TimeChangedEventArgs e)
    {
      var str = e.NewValue;
      if (!string.IsNullOrWhiteSpace(str) && !"0".Equals(str) && !"00".Equals(str))
      {
        DateTime? oStartDateValue = cnrStart.SelectedDate;
        bool showStartErr = (oStartDateValue != null);
        DateTime? oEndDateValue = cnrEnd.SelectedDate;
        bool showEndErr = (oEndDateValue != null);
        if (!(showStartErr && showEndErr))
        {
          if (!(showStartErr || showEndErr))
          {
            DateTime dt = this.GetTodayValue();
            if (sender == tscStartTime)
            {
              // Unsubscribing around the copy keeps the assignment from re-entering this handler.
              tscEndTime.TimeValueChanged -= tsc_TimeValueChanged;
              tscEndTime.DateTimeValue = this.tscStartTime.DateTimeValue;
              tscEndTime.TimeValueChanged += tsc_TimeValueChanged;
            }
            else if (sender == tscEndTime)
            {
              tscStartTime.TimeValueChanged -= tsc_TimeValueChanged;
              tscStartTime.DateTimeValue = this.tscEndTime.DateTimeValue;
              tscStartTime.TimeValueChanged += tsc_TimeValueChanged;
            }
            cnrStart.SelectedDate = dt;
            cnrEnd.SelectedDate = dt;
          }
          else
          {
            if (sender == tscStartTime && !showStartErr)
            {
              cnrStart.SelectedDate = oEndDateValue;
            }
            else if (sender == tscEndTime && !showEndErr)
            {
              cnrEnd.SelectedDate = oStartDateValue;
            }
          }
        }
      }
      this.CheckAndFixDateTimeValue(sender);
    }

    /// <summary>
    /// When both composed values exist and start is later, copies the changed side's time onto the
    /// other side's time control and leaves the dates as they are. With both on one day, moving the
    /// start time to 10:00 past an end of 09:00 sets the end time to 10:00.
    /// </summary>
    private void CheckAndFixDateTimeValue(object changedControl)
    {
      DateTime? oStartValue = this.StartDateTime;
      DateTime? oEndValue = this.EndDateTime;
      if (oStartValue != null && oEndValue != null && (oStartValue > oEndValue))
      {
        if (changedControl == tscStartTime || changedControl == cnrStart)
        {
          this.tscEndTime.TimeValueChanged -= tsc_TimeValueChanged;
          this.tscEndTime.DateTimeValue = this.tscStartTime.DateTimeValue;
          this.tscEndTime.TimeValueChanged += tsc_TimeValueChanged;
          return;
        }
        if (changedControl == tscEndTime || changedControl == cnrEnd)
        {
          this.tscStartTime.TimeValueChanged -= tsc_TimeValueChanged;
          this.tscStartTime.DateTimeValue = this.tscEndTime.DateTimeValue;
          this.tscStartTime.TimeValueChanged += tsc_TimeValueChanged;
        }
      }
    }

    #endregion
  }
}
