/*
 * A list row that shows a version title and date, each also set as its tooltip, and reports a left
 * click on the title through TextMouseLeftButtonDownEvent. Id is only stored, for the caller to
 * read back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// VersionNotesListItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class VersionNotesListItemControl : UserControl
    {
        /// <summary>
        /// Raised with this control as sender and the original MouseButtonEventArgs as arguments.
        /// </summary>
        public event EventHandler TextMouseLeftButtonDownEvent;
       
        public long Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string VersionTitle
        {
            get { return _versiontitle; }
            set
            {
                // The getter returns this stored string, not the text box content.
                _versiontitle = value;
                this.txtVersion.Text = _versiontitle;
                this.txtVersion.ToolTip = _versiontitle;
            }
        }

        public string VersionDate
        {
            get { return _versionDate; }
            set
            {
                _versionDate = value;
                this.txtVersionDate.Text = _versionDate;
                this.txtVersionDate.ToolTip = _versionDate;
            }
        }

        public VersionNotesListItemControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void txtVersion_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (TextMouseLeftButtonDownEvent != null) { TextMouseLeftButtonDownEvent(this, e); }
        }

        #region "--字段--"

        private long _id;//行号
        private string _versiontitle;//版本标题
        private string _versionDate;//版本日期

        #endregion
    }
}
