/*
 * Edits four boolean flags of an IssueGroupFilterCondition that is held in a dependency property.
 * Assigning the condition moves its PropertyChanged subscription from the old instance to the new
 * one, so outside changes to a flag show up in the matching check box. Confirm copies the boxes
 * into the condition, refreshes the bindings, hides the window and raises ConditionChanged. Cancel
 * or HideFilterCondition re-reads the bindings, which throws away any clicks that were not
 * confirmed. The window is collapsed, not closed, so ShowGroupFilterCondition can show it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;
using System.Windows.Controls.Primitives;

namespace LANTAVO.Desktop.Components.IM
{
    using System.ComponentModel;
    using Action = System.Action;

    /// <summary>
    /// IssueGroupFilterConditionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IssueGroupFilterConditionWindow : Window
    {

    

        /// <summary>
        /// Issue搜索属性.
        /// </summary>
        public static readonly DependencyProperty IssueGroupFilterConditionProperty =
            DependencyProperty.Register("IssueGroupFilterCondition", 
            typeof(IssueGroupFilterCondition), typeof(IssueGroupFilterConditionWindow), 
            new PropertyMetadata(null));

        /// <summary>
        /// Raised only by confirm, after all four flags are stored, with empty arguments.
        /// </summary>
        public event EventHandler ConditionChanged;

        public IssueGroupFilterConditionWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 以所属窗口和筛选条件初始化窗口.
        /// </summary>
        /// <param name="owner">所属窗口</param>
        /// <param name="issueGroupFilterCondition">筛选条件</param>
        public IssueGroupFilterConditionWindow(Window owner,
            IssueGroupFilterCondition issueGroupFilterCondition)
            : this()
        {
            this.Owner = owner;

            // Goes through the CLR setter rather than SetValue, so the PropertyChanged
            // subscription is made.
            this.IssueGroupFilterCondition = issueGroupFilterCondition;
        }

        /// <summary>
        /// Only assignments through this setter move the subscription. A value set straight on the
        /// dependency property, by SetValue or a binding, is not subscribed.
        /// </summary>
        public IssueGroupFilterCondition IssueGroupFilterCondition
        {
            get
            {
                return (IssueGroupFilterCondition)this.GetValue(IssueGroupFilterConditionProperty);

            }

            set
            {

                // Unsubscribes the previous condition so it no longer drives these boxes and no
                // longer keeps a reference to this window through its event.
                if (this.IssueGroupFilterCondition != null)
                {
                    this.IssueGroupFilterCondition.PropertyChanged -= new PropertyChangedEventHandler(IssueGroupFilterCondition_PropertyChanged);
                }

                if (value != null)
                {
                    // Assigning the same instance again first removes and then re-adds the
                    // handler, so it stays subscribed only once.
                    value.PropertyChanged += IssueGroupFilterCondition_PropertyChanged;
                }


                this.SetValue(IssueGroupFilterConditionProperty, value);
            }
        }



        /// <summary>
        /// When one of the four flags changes on the condition, its box takes the new value. Other
        /// property names are ignored.
        /// </summary>
        void IssueGroupFilterCondition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is IssueGroupFilterCondition))
            {
                return;
            }

            var condition = (IssueGroupFilterCondition)sender;


            switch (e.PropertyName)
            {
                case "UnReadAdditionalExplanation":
                    // Invoke allows the change to be raised from another thread. SetCurrentValue
                    // updates the box without replacing the binding on IsChecked.
                    this.Dispatcher.Invoke(
                        new Action(
                            () => { cbxUnReadAdditionalExplanation.SetCurrentValue(CheckBox.IsCheckedProperty, condition.UnReadAdditionalExplanation); }));
                    break;
                case "LeaveMessageToClient":
                    this.Dispatcher.Invoke(
                       new Action(
                           () => { cbxLeaveMessageToClient.SetCurrentValue(CheckBox.IsCheckedProperty, condition.LeaveMessageToClient); }));
                    break;
                case "UploadSystemFile":
                    this.Dispatcher.Invoke(
                        new Action(
                            () => { cbxUploadSystemFile.SetCurrentValue(CheckBox.IsCheckedProperty, condition.UploadSystemFile); }));
                    break;
                case "AuthFileInstall":
                    this.Dispatcher.Invoke(
                        new Action(
                            () => { cbxAuthFileInstall.SetCurrentValue(CheckBox.IsCheckedProperty, condition.AuthFileInstall); }));
                    break;
                default:
                    break;
            }

        }

        public void ShowGroupFilterCondition()
        {
            // Show is non-modal. UpdateLayout runs before Focus so the check box is laid out and
            // can take focus.
            this.Show();
            this.UpdateLayout();
            cbxUnReadAdditionalExplanation.Focus();
        }



        private void btnFilterComfirm_Click(object sender, RoutedEventArgs e)
        {
            // The window is collapsed before the event is raised, so a later HideFilterCondition
            // call returns early and leaves the boxes as confirmed.
            this.Visibility = System.Windows.Visibility.Collapsed;

            //将check框的最新值写入DependencyProperty
            //1 复用绑定，更新目标
            this.IssueGroupFilterCondition.UnReadAdditionalExplanation = (cbxUnReadAdditionalExplanation.IsChecked == true) ? true : false;
            // IsChecked == true stores a null (indeterminate) box as false. UpdateTarget then
            // copies the stored value back into the box, so an indeterminate box shows as
            // unchecked after confirm.
            this.cbxUnReadAdditionalExplanation.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();

            this.IssueGroupFilterCondition.LeaveMessageToClient = (cbxLeaveMessageToClient.IsChecked == true) ? true : false;
            this.cbxLeaveMessageToClient.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();

            this.IssueGroupFilterCondition.UploadSystemFile = (cbxUploadSystemFile.IsChecked == true) ? true : false;
            this.cbxUploadSystemFile.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();

            this.IssueGroupFilterCondition.AuthFileInstall = (cbxAuthFileInstall.IsChecked == true) ? true : false;
            this.cbxAuthFileInstall.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();


            // Raised only after all four flags have been written, so subscribers read a complete
            // condition.
            ConditionChanged?.Invoke(this, EventArgs.Empty);

        }

        private void btnFilterCancel_Click(object sender, RoutedEventArgs e)
        {
            this.HideFilterCondition();
        }

        public void HideFilterCondition()
        {
            // When the window is already hidden or collapsed, this does nothing, and CancelCore
            // does not run again.
            if (this.Visibility == Visibility.Hidden || this.Visibility == Visibility.Collapsed)
            {
                return;
            }

            this.Visibility = System.Windows.Visibility.Collapsed;

            CancelCore();

        }

        /// <summary>
        /// UpdateTarget overwrites each box with the condition's current value and discards clicks
        /// that were not confirmed. Each box's IsChecked needs a binding, or GetBindingExpression
        /// gives nothing to update.
        /// </summary>
        private void CancelCore()
        {
            this.cbxUnReadAdditionalExplanation.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();

            this.cbxLeaveMessageToClient.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();

            this.cbxUploadSystemFile.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();

            this.cbxAuthFileInstall.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();

        }



    }
}
