/*
 * A clickable star rating in which up to ten star buttons, btn0 to btn9, show a grade as a run of
 * lit stars. Each star is worth 10 / StartNum in integer division. Clicking star index i stores (i
 * + 1) times that step in Grade, and GetEndIndexByGrade maps a grade back to the last star to
 * light. Hovering lights stars up to the hovered one without storing a grade, and leaving repaints
 * from the stored one; each of these raises its matching public handler. Sizes and brushes are
 * fixed once in UserControl_Loaded, and Grade writes repaint only after that.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public partial class StarRank : UserControl
    {
        /// <summary>
        /// Defaults to Classic and is read only by AdjustTheme at load; with no change callback, a
        /// later change does not restyle the stars.
        /// </summary>
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register("Theme", typeof(StarTheme), typeof(StarRank), new PropertyMetadata(StarTheme.Classic));

        /// <summary>
        /// Defaults to None, which keeps stars sized to the control's ActualHeight; read only by
        /// AdjustSize at load.
        /// </summary>
        public static readonly DependencyProperty StarSizeProperty = DependencyProperty.Register("StarSize", typeof(StarSize), typeof(StarRank), new PropertyMetadata(StarSize.None));

        /// <summary>
        /// Stored grade, default 0, on the scale of getGradebyindex: multiples of 10 / StartNum.
        /// </summary>
        public static readonly DependencyProperty GradeProperty = DependencyProperty.Register("Grade", typeof(double), typeof(StarRank), new PropertyMetadata((double)0));

        /// <summary>
        /// Set at the end of load; until then the Grade setter does not paint, because the brushes
        /// are not yet filled.
        /// </summary>
        private bool _firstloaded;

        /// <summary>
        /// The highlight pair paints lit stars and the plain pair unlit ones; all four come from
        /// AdjustTheme and stay null if Theme is neither Classic nor Dark.
        /// </summary>
        private Brush _highlightForeBrush;
        private Brush _highlightBackBrush;
        private Brush _foreBrush;
        private Brush _backBrush;
        /// <summary>
        /// True only while StackPanel_Click writes Grade, so the setter does not repaint over the
        /// highlight the click already drew.
        /// </summary>
        private bool _setMode;
        /// <summary>
        /// Raised after a click has stored the new Grade; the sender's Grade holds it.
        /// </summary>
        public EventHandler<EventArgs> GradeComfirmed;
        /// <summary>
        /// Raised on hover with the grade the hovered star would give; Grade itself is not changed.
        /// </summary>
        public EventHandler<GradeMouseEnterEventArgs> GradeMouseEnter;
        /// <summary>
        /// Raised after the highlight has been reset to the stored Grade.
        /// </summary>
        public EventHandler<GradeMouseLeaveEventArgs> GradeMouseLeave;
      
        #region Properties

        public StarTheme Theme
        {
            get { return (StarTheme)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }

        public StarSize StarSize
        {
            get { return (StarSize)GetValue(StarSizeProperty); }
            set { SetValue(StarSizeProperty, value); }
        }
       
        /// <summary>
        /// Visible star count, default 5; it also sets the step 10 / StartNum, which throws
        /// DivideByZeroException at 0 and is 0 above 10, and only ten buttons exist.
        /// </summary>
        private int _startNum = 5;
        public int StartNum 
        {
            get
            {
                return _startNum;
            }
            set
            {
                _startNum = value;
                SetStartVisibility();
            }

        }
        public double Grade
        {
            get { return (double)GetValue(GradeProperty); }
            set 
            {
                // Only writes through this CLR setter repaint; a binding or a direct SetValue
                // stores the value without running this code.
                SetValue(GradeProperty, value);
                if (!_setMode && _firstloaded)
                {
                    HighLightStarsByGrade(value);
                }
            }
        }

        #endregion

        public StarRank()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// Order matters: square sizing first, then AdjustSize may override it, AdjustTheme must
        /// fill the brushes before HighLightStarsByGrade paints with them, and only then does
        /// _firstloaded let later Grade writes repaint.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Makes every star a square as tall as the control, which AdjustSize keeps for
            // StarSize.None.
            btn0.Height = this.ActualHeight;
            btn1.Height = this.ActualHeight;
            btn2.Height = this.ActualHeight;
            btn3.Height = this.ActualHeight;
            btn4.Height = this.ActualHeight;
            btn5.Height = this.ActualHeight;
            btn6.Height = this.ActualHeight;
            btn7.Height = this.ActualHeight;
            btn8.Height = this.ActualHeight;
            btn9.Height = this.ActualHeight;

            btn0.Width = this.ActualHeight;
            btn1.Width = this.ActualHeight;
            btn2.Width = this.ActualHeight;
            btn3.Width = this.ActualHeight;
            btn4.Width = this.ActualHeight;
            btn5.Width = this.ActualHeight;
            btn6.Width = this.ActualHeight;
            btn7.Width = this.ActualHeight;
            btn8.Width = this.ActualHeight;
            btn9.Width = this.ActualHeight;

            AdjustSize();
            AdjustTheme();
            HighLightStarsByGrade(Grade);
            _firstloaded = true;
            SetStartVisibility();
        }

        /// <summary>
        /// Star i is visible only when i &lt; StartNum; e.g. StartNum 3 shows btn0 to btn2 and
        /// collapses btn3 to btn9.
        /// </summary>
        private void SetStartVisibility()
        {
            btn0.Visibility = _startNum > 0 ? Visibility.Visible : Visibility.Collapsed;
            btn1.Visibility = _startNum > 1 ? Visibility.Visible : Visibility.Collapsed;
            btn2.Visibility = _startNum > 2 ? Visibility.Visible : Visibility.Collapsed;
            btn3.Visibility = _startNum > 3 ? Visibility.Visible : Visibility.Collapsed;
            btn4.Visibility = _startNum > 4 ? Visibility.Visible : Visibility.Collapsed;
            btn5.Visibility = _startNum > 5 ? Visibility.Visible : Visibility.Collapsed;
            btn6.Visibility = _startNum > 6 ? Visibility.Visible : Visibility.Collapsed;
            btn7.Visibility = _startNum > 7 ? Visibility.Visible : Visibility.Collapsed;
            btn8.Visibility = _startNum > 8 ? Visibility.Visible : Visibility.Collapsed;
            btn9.Visibility = _startNum > 9 ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Converts fixed colour strings to brushes; Classic gives lit stars distinct fore and back
        /// brushes, while Dark uses one colour for both lit brushes.
        /// </summary>
        private void AdjustTheme()
        {
            if (Theme == StarTheme.Classic)
            {
                _highlightForeBrush = (Brush)new BrushConverter().ConvertFromString("#DA8855");
                _highlightBackBrush = (Brush)new BrushConverter().ConvertFromString("#FFBA00");
                _foreBrush = (Brush)new BrushConverter().ConvertFromString("#BEBDBF");
                _backBrush = (Brush)new BrushConverter().ConvertFromString("#BEBDBF");
            }
            else if (Theme == StarTheme.Dark)
            {
                _highlightForeBrush = (Brush)new BrushConverter().ConvertFromString("#5F5E5F");
                _highlightBackBrush = (Brush)new BrushConverter().ConvertFromString("#5F5E5F");
                _foreBrush = (Brush)new BrushConverter().ConvertFromString("#BEBDBF");
                _backBrush = (Brush)new BrushConverter().ConvertFromString("#BEBDBF");
            }
        }

        /// <summary>
        /// Medium gives 15 by 15 stars with a 5-unit left margin, Small 10 by 10 with 3; btn0 gets
        /// no margin so the row starts flush.
        /// </summary>
        private void AdjustSize()
        {
            if (StarSize == StarSize.None)
            {
                return;
            }
            else if (StarSize == StarSize.Medium)
            {
                btn0.Height = 15;
                btn1.Height = 15;
                btn2.Height = 15;
                btn3.Height = 15;
                btn4.Height = 15;
                btn5.Height = 15;
                btn6.Height = 15;
                btn7.Height = 15;
                btn8.Height = 15;
                btn9.Height = 15;

                btn0.Width = 15;
                btn1.Width = 15;
                btn2.Width = 15;
                btn3.Width = 15;
                btn4.Width = 15;
                btn5.Width = 15;
                btn6.Width = 15;
                btn7.Width = 15;
                btn8.Width = 15;
                btn9.Width = 15;

                btn1.Margin = new Thickness(5, 0, 0, 0);
                btn2.Margin = new Thickness(5, 0, 0, 0);
                btn3.Margin = new Thickness(5, 0, 0, 0);
                btn4.Margin = new Thickness(5, 0, 0, 0);
                btn5.Margin = new Thickness(5, 0, 0, 0);
                btn6.Margin = new Thickness(5, 0, 0, 0);
                btn7.Margin = new Thickness(5, 0, 0, 0);
                btn8.Margin = new Thickness(5, 0, 0, 0);
                btn9.Margin = new Thickness(5, 0, 0, 0);
            }
            else if (StarSize == StarSize.Small)
            {
                btn0.Height = 10;
                btn1.Height = 10;
                btn2.Height = 10;
                btn3.Height = 10;
                btn4.Height = 10;
                btn5.Height = 10;
                btn6.Height = 10;
                btn7.Height = 10;
                btn8.Height = 10;
                btn9.Height = 10;

                btn0.Width = 10;
                btn1.Width = 10;
                btn2.Width = 10;
                btn3.Width = 10;
                btn4.Width = 10;
                btn5.Width = 10;
                btn6.Width = 10;
                btn7.Width = 10;
                btn8.Width = 10;
                btn9.Width = 10;      

                btn1.Margin = new Thickness(3, 0, 0, 0);
                btn2.Margin = new Thickness(3, 0, 0, 0);
                btn3.Margin = new Thickness(3, 0, 0, 0);
                btn4.Margin = new Thickness(3, 0, 0, 0);
                btn5.Margin = new Thickness(3, 0, 0, 0);
                btn6.Margin = new Thickness(3, 0, 0, 0);
                btn7.Margin = new Thickness(3, 0, 0, 0);
                btn8.Margin = new Thickness(3, 0, 0, 0);
                btn9.Margin = new Thickness(3, 0, 0, 0);
            }
                        
        }

        /// <summary>
        /// Handles a click bubbling up from a star; OriginalSource must be a star button, since its
        /// name gives the index. E.g. with StartNum 3, clicking btn2 stores Grade 9.
        /// </summary>
        private void StackPanel_Click(object sender, RoutedEventArgs e)
        {
            CButton btn = e.OriginalSource as CButton;
            int index = GetIndexOfCurrentStar(btn);
            HighLightStarsByIndex(index);
            // Guards the Grade write so the setter does not repaint by grade, keeping the click's
            // own highlight.
            _setMode = true;
            Grade = getGradebyindex(index);
            _setMode = false;
            if (GradeComfirmed != null)
            {
                GradeComfirmed(this, new EventArgs());
            }
        }
        /// <summary>
        /// With 5 stars the step is 2, so index 2 gives 6; with 3 stars the step is 3 and the top
        /// grade is 9, not 10.
        /// </summary>
        private double getGradebyindex(int index)
        {
            return (index + 1) * (10 / _startNum);
        }
        /// <summary>
        /// Lights stars up to the hovered one as a preview; StackPanel_MouseLeave later restores
        /// the stored Grade.
        /// </summary>
        private void btn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CButton btn = sender as CButton;
            int index = GetIndexOfCurrentStar(btn);
            HighLightStarsByIndex(index);
            if (GradeMouseEnter != null)
            {
                GradeMouseEnter(this, new GradeMouseEnterEventArgs(getGradebyindex(index)));
            }
        }

        /// <summary>
        /// Parses the text after the first three characters of the name, so btn7 gives 7; a name
        /// not in the btnN form makes Convert.ToInt32 throw.
        /// </summary>
        private int GetIndexOfCurrentStar(System.Windows.Controls.Button button)
        {
            return Convert.ToInt32(button.Name.ToString().Substring(3));
        }

        /// <summary>
        /// Lights stars 0 to index inclusive and dims index + 1 to StartNum - 1; index -1 dims
        /// every visible star. Buttons are found by name, so the btnN naming must hold.
        /// </summary>
        private void HighLightStarsByIndex(int index)
        {
            for (int i = 0; i <= index; i++)
            {
                var btn = this.FindName("btn" + i) as System.Windows.Controls.Button;
                btn.Foreground = _highlightForeBrush;
                btn.Background = _highlightBackBrush;
            }

            for (int i = index + 1; i < _startNum; i++)
            {
                var btn = this.FindName("btn" + i) as System.Windows.Controls.Button;
                btn.Foreground = _foreBrush;
                btn.Background = _backBrush;
            }
        }

        /// <summary>
        /// Inverse of getGradebyindex: with 5 stars (step 2), grades below 2 give -1, 2 to under 4
        /// give 0, and 6 gives 2, so clicked grades round-trip. Each band also needs StartNum large
        /// enough, and a grade past the last band falls through to StartNum - 1, e.g. 13 with 5
        /// stars gives 4.
        /// </summary>
        private int GetEndIndexByGrade(double grade)
        {


            if (grade < 0)
            {
                return -1;
            }
            else if (grade < 10 / _startNum)
            {
                return -1;
            }
            else if (grade < 2 * (10 / _startNum) && _startNum >= 1)
            {
                return 0;
            }
            else if (grade < 3 * (10 / _startNum) && _startNum >= 2)
            {
                return 1;
            }
            else if (grade < 4 * (10 / _startNum) && _startNum >= 3)
            {
                return 2;
            }
            else if (grade < 5 * (10 / _startNum) && _startNum >= 4)
            {
                return 3;
            }
            else if (grade < 6 * (10 / _startNum) && _startNum >= 5)
            {
                return 4;
            }
            else if (grade < 7 * (10 / _startNum) && _startNum >= 6)
            {
                return 5;
            }
            else if (grade < 8 * (10 / _startNum) && _startNum >= 7)
            {
                return 6;
            }
            else if (grade < 9 * (10 / _startNum) && _startNum >= 8)
            {
                return 7;
            }
            else if (grade < 10 * (10 / _startNum) && _startNum >= 9)
            {
                return 8;
            }
            else if (grade < 11 * (10 / _startNum) && _startNum >= 10)
            {
                return 9;
            }
            else if (grade >= 11 * (10 / _startNum) && _startNum >= 10)
            {
                return 9;
            }
            return _startNum - 1;
        }

        private void HighLightStarsByGrade(double grade)
        {
            int index = GetEndIndexByGrade(grade);
            HighLightStarsByIndex(index);
        }

        /// <summary>
        /// Ends a hover preview by repainting from the stored Grade, then reports that grade.
        /// </summary>
        private void StackPanel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            HighLightStarsByGrade(Grade);
            if (GradeMouseLeave != null)
            {
                GradeMouseLeave(this, new GradeMouseLeaveEventArgs(Grade));
            }
        }
    }

    /// <summary>
    /// Carries the grade the hovered star would give, taken from getGradebyindex.
    /// </summary>
    public class GradeMouseEnterEventArgs : EventArgs
    {
        public GradeMouseEnterEventArgs(double newGrade)
        {
            this.NewGrade = newGrade;
        }
        public double NewGrade { get; private set; }
    }
    /// <summary>
    /// Carries the stored Grade at the moment the pointer left.
    /// </summary>
    public class GradeMouseLeaveEventArgs : EventArgs
    {
        public GradeMouseLeaveEventArgs(double currentGrade)
        {
            this.CurrentGrade = currentGrade;
        }
        public double CurrentGrade { get; private set; }
    }
}
