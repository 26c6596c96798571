/*
 * Displays one overdue issue row with its CRM id and overtime text. Each setter stores its value
 * and writes it straight into its text block as both text and tooltip. The properties can
 * therefore be set at any point after construction, before or after the control loads.
 */
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// IssueOverTimeListItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class IssueOverTimeListItemControl : UserControl
    {
        private const string LOG_NAME = "IssueOverTimeListItemControl";

        private long _id;
        private string _crmId;
        private string _overTime;


        #region 共用属性

        public string CrmId
        {
            get
            {
                return _crmId;
            }
            set
            {
                _crmId = value;
                this.txtCrmId.Text = _crmId;
                this.txtCrmId.ToolTip = _crmId;
            }
        }

        public string OverTime
        {
            get
            {
                return _overTime;
            }
            set
            {
                _overTime = value;
                this.txtOverTime.Text = _overTime;
                this.txtOverTime.ToolTip = _overTime;
            }
        }

        #endregion

        public IssueOverTimeListItemControl()
        {
            InitializeComponent();
        }
    }
}
