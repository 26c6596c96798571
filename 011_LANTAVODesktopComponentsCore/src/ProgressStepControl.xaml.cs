/*
 * Displays one numbered step of a progress indicator. Its DataContext is a ProgressStepContext
 * whose PropertyChanged notifications push StepNum, StepDesc and StepCompletionTime to the XAML
 * bindings. The StepStyle setter recolors the named elements imgBg, imgStep and txtStepNum
 * directly, and the other properties forward to the context.
 */
using LANTAVO.Desktop.Components.Core.Control;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Components.Core
{
    public enum StepStyle
    {
        CompletedStyle,//完成或进行中样式
        WaitingStyle,//等待下一步样式
        ProcessingStyle,//当前步骤样式
    }


    /// <summary>
    /// Interaction logic for ProgressStepControl.xaml
    /// </summary>
    public partial class ProgressStepControl : UserControl
    {
        /// <summary>
        /// Starts as WaitingStyle without running the setter, so the colors declared in XAML apply
        /// until StepStyle is assigned.
        /// </summary>
        private StepStyle _stepStyle = StepStyle.WaitingStyle;
        /// <summary>
        /// Created with the control and set as DataContext in the constructor; assigning a
        /// different object to this field later does not change DataContext.
        /// </summary>
        public ProgressStepContext _progressStepContextContext = new ProgressStepContext();

        
        public ProgressStepControl()
        {
            InitializeComponent();
            this.DataContext = _progressStepContextContext;
        }

        public StepStyle StepStyle
        {
            get { return _stepStyle; }
            set
            {
                _stepStyle = value;
                // Each style builds new brushes from ARGB hex strings with BrushConverter; a value
                // not listed leaves the current colors in place.
                switch (_stepStyle)
                {
                    // Completed and processing share the same background fill; they differ in the
                    // step fill and the number's text color.
                    case StepStyle.CompletedStyle:
                        imgBg.Fill = (Brush)new BrushConverter().ConvertFromString(@"#FF434F69");
                        imgStep.Fill = (Brush)new BrushConverter().ConvertFromString(@"#FF434F69");
                        txtStepNum.Foreground = Brushes.White;
                        break;
                    case StepStyle.WaitingStyle:
                        imgBg.Fill = (Brush)new BrushConverter().ConvertFromString(@"#FFC6C2BD");
                        imgStep.Fill = (Brush)new BrushConverter().ConvertFromString(@"#FFC6C2BD");
                        txtStepNum.Foreground = Brushes.White;
                        break;
                    case StepStyle.ProcessingStyle:
                        imgBg.Fill = (Brush)new BrushConverter().ConvertFromString(@"#FF434F69");
                        imgStep.Fill = (Brush)new BrushConverter().ConvertFromString(@"#FFF0F0F0");
                        txtStepNum.Foreground = Brushes.DimGray;
                        break;
                    default:
                        break;
                }
            }
        }

        public int StepNum
        {
            get
            {
                try
                {
                    // The number is stored as text, so an unset (null) or non-numeric value makes
                    // int.Parse throw and the getter returns -1.
                    return int.Parse(_progressStepContextContext.StepNum);
                }
                catch (Exception)
                {
                    return -1;
                }
            }
            set
            {
                // Zero and negative numbers are clamped to 1, e.g. StepNum = -3 stores "1" and
                // reads back 1.
                if (value <= 0)
                {
                    _progressStepContextContext.StepNum = "1";
                }
                else
                {
                    _progressStepContextContext.StepNum = value.ToString();
                }
            }
        }

        public string StepDesc
        {
            get { return _progressStepContextContext.StepDesc; }
            set { _progressStepContextContext.StepDesc = value; }
        }
        public string StepCompletionTime
        {
            get { return _progressStepContextContext.StepCompletionTime; }
            set { _progressStepContextContext.StepCompletionTime = value; }
        }
    }

    public class ProgressStepContext : INotifyPropertyChanged
    {
        private string _stepNum;
        private string _stepDesc;
        private string _stepCompletionTime;

        public event PropertyChangedEventHandler PropertyChanged;

        public string StepNum
        {
            get
            {
                return _stepNum;
            }
            set
            {
                _stepNum = value;
                // Each setter raises PropertyChanged with its own property name even when the
                // value is unchanged, so bound text refreshes on every assignment.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("StepNum"));
                }
            }
        }

        public string StepDesc
        {
            get
            {
                return _stepDesc;
            }
            set
            {
                _stepDesc = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("StepDesc"));
                }
            }
        }

        public string StepCompletionTime
        {
            get
            {
                return _stepCompletionTime;
            }
            set
            {
                _stepCompletionTime = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("StepCompletionTime"));
                }
            }
        }
    }
}
