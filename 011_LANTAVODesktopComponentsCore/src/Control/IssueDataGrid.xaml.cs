/*
 * Fills the control's grid named dataGrid with five fixed IssueView rows when the control is
 * constructed. The constructor builds the list locally and hands it straight to the grid's
 * ItemsSource, so nothing else in the class keeps a reference to the rows. IssueView is a plain
 * holder of eight text properties that the grid displays.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// IssueDataGrid.xaml 的交互逻辑
    /// </summary>
    public partial class IssueDataGrid : UserControl
    {
        public IssueDataGrid()
        {
            // Must run before dataGrid is touched, because InitializeComponent creates that field
            // from the XAML; moving the assignment above it would throw a null reference.
            InitializeComponent();
            // Local only: after the constructor returns, the grid's ItemsSource is the sole path
            // to these rows.
            List<IssueView> sampleIssues = new List<IssueView>();
            // The five entries differ only in code, time and, for the first, the issuer; codes run
            // 000001 to 000005 and times rise with them, so list order already matches time order.
            sampleIssues.Add(new IssueView()
            {
                IssueCode = "ES170820000001",
                IssueTime = "2017-08-20 08:55:52",
                Issuer = "王五",
                IssueStatus = "已结案",
                IssueDesc = "问题测试提交浏览hellowword",
                IssueProcessor = "赵六",
                LatestAnswer = "问题测试提交浏览hellowword",
                Contact = "1300000000"
            });
            sampleIssues.Add(new IssueView()
            {
                IssueCode = "ES170820000002",
                IssueTime = "2017-08-20 09:10:00",
                Issuer = "李四",
                IssueStatus = "已结案",
                IssueDesc = "问题测试提交浏览hellowword",
                IssueProcessor = "赵六",
                LatestAnswer = "问题测试提交浏览hellowword",
                Contact = "1300000000"
            });
            sampleIssues.Add(new IssueView()
            {
                IssueCode = "ES170820000003",
                IssueTime = "2017-08-20 09:25:22",
                Issuer = "李四",
                IssueStatus = "已结案",
                IssueDesc = "问题测试提交浏览hellowword",
                IssueProcessor = "赵六",
                LatestAnswer = "问题测试提交浏览hellowword",
                Contact = "1300000000"
            });
            sampleIssues.Add(new IssueView()
            {
                IssueCode = "ES170820000004",
                IssueTime = "2017-08-20 10:20:22",
                Issuer = "李四",
                IssueStatus = "已结案",
                IssueDesc = "问题测试提交浏览hellowword",
                IssueProcessor = "赵六",
                LatestAnswer = "问题测试提交浏览hellowword",
                Contact = "1300000000"
            });
            sampleIssues.Add(new IssueView()
            {
                IssueCode = "ES170820000005",
                IssueTime = "2017-08-20 11:25:22",
                Issuer = "李四",
                IssueStatus = "已结案",
                IssueDesc = "问题测试提交浏览hellowword",
                IssueProcessor = "赵六",
                LatestAnswer = "问题测试提交浏览hellowword",
                Contact = "1300000000"
            });
            // The grid builds its columns from IssueView's public properties, because the XAML
            // declares none. Each row shows the eight properties as text, so times sort as
            // strings, not dates. Setting ItemsSource to a List gives a fixed snapshot: later Add
            // calls on sampleIssues do not refresh the grid.
            this.dataGrid.ItemsSource = sampleIssues;
        }
    }
    /// <summary>
    /// Has no change notification, so a property set from code after binding is not redrawn in the
    /// grid, though edits made through the grid do reach the object.
    /// </summary>
    public class IssueView
    {
        /// <summary>
        /// Nothing enforces that codes are unique or that IssueTime holds a valid date; every value
        /// is stored and shown as given.
        /// </summary>
        public string IssueCode { get; set; }
        public string IssueTime { get; set; }
        public string Issuer { get; set; }
        public string IssueStatus { get; set; }
        public string IssueDesc { get; set; }
        public string IssueProcessor { get; set; }
        public string LatestAnswer { get; set; }
        public string Contact { get; set; }
    }
}
