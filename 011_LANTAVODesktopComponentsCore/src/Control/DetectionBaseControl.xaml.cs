/*
 * Drives a detection screen: a header with title, image, two buttons, a progress message and
 * percent, plus a navigation frame below. Every header and progress property forwards to one
 * shared DetectionContext, which is the DataContext, so the XAML bindings refresh through its
 * PropertyChanged. The _detectionStatus field is the state machine: CheckStated enters Checking
 * and spins the header image, CheckCancel and CheckCompeleted enter Compeleted and stop the spin,
 * and button 2 in Compeleted navigates back and resets to None. CheckCancel and CheckCompeleted
 * marshal onto the UI thread themselves; CheckStated does not, so it must be called on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace LANTAVO.Desktop.Components.Core.Control {
    /// <summary>
    /// DetectionBaseControl.xaml 的交互逻辑
    /// </summary>
    public partial class DetectionBaseControl : UserControl {
        /// <summary>
        /// The setter only stores the value; it changes no button text, visibility or animation,
        /// which only the Check methods and the button 2 handler do.
        /// </summary>
        public DetectionStatus DetectionStatus
        {
            get { return _detectionStatus; }
            set { _detectionStatus = value; }
        }
        public string HeaderTitle
        {
            get { return _detectionContext.HeaderTitle; }
            set { _detectionContext.HeaderTitle = value; }
        }
        /// <summary>
        /// Keeps the last value in _imageSource and pushes it to the context only when it differs,
        /// so setting the same path twice raises no binding update.
        /// </summary>
        public string HeaderImage
        {
            get { return _imageSource; }
            set
            {
                if (value != _imageSource) {
                    _imageSource = value;
                        _detectionContext.HeaderImageSource = _imageSource;
                }
            }
        }
        public string HeaderButton_01
        {
            get { return _detectionContext.HeaderButton_01Content; }
            set
            {
                _detectionContext.HeaderButton_01Content = value;
            }
        }
        public string HeaderButton_02
        {
            get { return _detectionContext.HeaderButton_02Content; }
            set
            {
                _detectionContext.HeaderButton_02Content = value;
            }
        }
        public string ProgressMsg
        {
            get { return _detectionContext.ProgressMsg; }
            set
            {
                _detectionContext.ProgressMsg = value;
            }
        }
        public Brush ProgressMsgForeground {
            get { return _detectionContext.ProgressMsgForeground; }
            set { _detectionContext.ProgressMsgForeground = value; }
        }
        public  int ProgressPercent
        {
            get { return _detectionContext.ProgressPercent; }
            set
            {
                _detectionContext.ProgressPercent = value;
            }
        }
        /// <summary>
        /// Write-only; the list is handed straight to the frame.
        /// </summary>
        public List<string> NavPages {
            set { frm.NavPages = value; }
        }
        /// <summary>
        /// Setting this navigates at once by assigning frm.Source; the stored Uri is also the page
        /// button 2 returns to after a completed check.
        /// </summary>
        public Uri NavPageSource
        {
            get { return _navPageSource; }
            set
            {
                this._navPageSource = value;
                this.frm.Source = this._navPageSource;
            }
        }
        public CFrame DetectionFram
        {
            get { return frm; }
        }
        public event EventHandler HeaderButton_01_Clicked;
        public event EventHandler HeaderButton_02_Clicked;
        public event EventHandler<NavigationEventArgs> FrameNavigatedEvent;
        private DetectionStatus _detectionStatus ;
        private string _imageSource;
        private Uri _navPageSource;
        /// <summary>
        /// DataContext is bound to this instance in the constructor, so putting a new object in
        /// this field afterwards leaves the bindings on the old one.
        /// </summary>
        public DetectionContext _detectionContext = new DetectionContext();
        public DetectionBaseControl() {
            InitializeComponent();

            // Set after InitializeComponent, so bindings declared in the XAML resolve against the
            // shared context.
            this.DataContext = _detectionContext;
        }
        protected override void OnInitialized(EventArgs e) {
            // Sets the frame's slide orientation before base.OnInitialized raises the Initialized
            // event, so handlers of that event see it already set.
            this.InitNavigationFrame();
            base.OnInitialized(e);
        }
        public void CheckStated() {
            // Clicks on button 1 are ignored from here on, and button 2 raises
            // HeaderButton_02_Clicked, which lets the host stop the check.
            _detectionStatus = DetectionStatus.Checking;
            _detectionContext.HeaderButton_01_Background = (Brush)new BrushConverter().ConvertFromString("#FF1FB8B3");
            _detectionContext.HeaderButton_02_Background = (Brush)new BrushConverter().ConvertFromString("#FF3086DD");
            btn_01.Visibility = System.Windows.Visibility.Hidden;
            _detectionContext.HeaderButton_02Content = TryFindResource("StopCheck") as string;
            RotateTransform rotateTransform = new RotateTransform(0, 0.5, 0.5);
            imgHeader.RenderTransform = rotateTransform;
            // Turns 0 to 360 degrees in 4 seconds, i.e. 90 degrees per second, repeating until the
            // transform is replaced.
            DoubleAnimation animation = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(4)));
            animation.RepeatBehavior = RepeatBehavior.Forever;
            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, animation);
        }

        public void CheckCancel() {
            // Runs synchronously on the control's dispatcher, so it can be called from a worker
            // thread and has finished when it returns.
            this.Dispatcher.Invoke(new Action(() => {
                Brush bg1 = (Brush)new BrushConverter().ConvertFromString("#FF1FB8B3");
                Brush bg2 = (Brush)new BrushConverter().ConvertFromString("#FF3086DD");

                // Compeleted makes the next button 2 click reset the screen instead of raising
                // HeaderButton_02_Clicked.
                _detectionStatus = DetectionStatus.Compeleted;
                _detectionContext.HeaderButton_01_Background = bg1;
                _detectionContext.HeaderButton_02_Background = bg2;
                btn_01.Visibility = System.Windows.Visibility.Hidden;
                _detectionContext.HeaderButton_02Content = TryFindResource("ReCheck") as string;
                RotateTransform rotateTransform = new RotateTransform(0, 0.5, 0.5);
                // Assigning a fresh transform at angle 0 discards the animated one, which stops
                // the spin and shows the image upright.
                imgHeader.RenderTransform = rotateTransform;
                var point = rotateTransform.Transform(new Point(0, 0));
            }));
        }

        /// <summary>
        /// Same as CheckCancel except that button 1 is shown again with the CommitUpdate text.
        /// </summary>
        public void CheckCompeleted() {
            this.Dispatcher.Invoke(new Action(() => {
                Brush bg1 = (Brush)new BrushConverter().ConvertFromString("#FF1FB8B3");
                Brush bg2 = (Brush)new BrushConverter().ConvertFromString("#FF3086DD");

                _detectionStatus = DetectionStatus.Compeleted;
                _detectionContext.HeaderButton_01_Background = bg1;
                _detectionContext.HeaderButton_02_Background = bg2;
                btn_01.Visibility = System.Windows.Visibility.Visible;
                _detectionContext.HeaderButton_02Content = TryFindResource("ReCheck") as string;
                // TryFindResource yields null when the key is missing or not a string, which
                // leaves the button empty.
                _detectionContext.HeaderButton_01Content = TryFindResource("CommitUpdate") as string;
                RotateTransform rotateTransform = new RotateTransform(0, 0.5, 0.5);
                imgHeader.RenderTransform = rotateTransform;
                var point = rotateTransform.Transform(new Point(0, 0));
            }));
        }

        private void InitNavigationFrame() {
            this.frm.SlideOrientation =System.Windows.Controls.Orientation.Horizontal;
        }

        private void frm_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e) {
            // Forwards each navigation of the inner frame to host subscribers, with this control
            // as sender.
            if (this.FrameNavigatedEvent != null) {
                FrameNavigatedEvent(this, e);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e) {

        }

        private void Button_Click_1(object sender, RoutedEventArgs e) {
            // While a check runs, button 1 is hidden and its clicks are dropped here as well.
            if (_detectionStatus == DetectionStatus.Checking) {
                return;
            }
            if (HeaderButton_01_Clicked != null) {
                HeaderButton_01_Clicked(this, e);
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e) {
            // After a completed or cancelled check the control resets itself locally: back to the
            // selection page, default button texts, status None.
            if (_detectionStatus == DetectionStatus.Compeleted) {
                //回退到选择页面
                frm.Navigate(NavPageSource);
                _detectionContext.HeaderButton_02Content = TryFindResource("CheckAll") as string;
                _detectionContext.HeaderButton_01Content = TryFindResource("StartCheck") as string;
                btn_01.Visibility = System.Windows.Visibility.Visible;
                _detectionStatus = DetectionStatus.None;
                // Goes through the public properties so the bound progress text and bar clear at
                // once.
                ProgressMsg = "";
                ProgressPercent = 0;
            } else {
                // In None or Checking the host decides what the click means, for example starting
                // or stopping a check.
                if (HeaderButton_02_Clicked != null) {
                    HeaderButton_02_Clicked(this, e);
                }
            }
        }
    }
}
