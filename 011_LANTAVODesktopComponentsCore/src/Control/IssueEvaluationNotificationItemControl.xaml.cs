using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// The body of the case-evaluation pop-up: the case it asks to evaluate.
    /// </summary>
    public partial class IssueEvaluationNotificationItemControl : UserControl
    {
        public IssueEvaluationNotificationItemControl()
        {
            InitializeComponent();
        }

        public string Title
        {
            get { return txtTitle.Text; }
            set { txtTitle.Text = value; }
        }
    }
}
