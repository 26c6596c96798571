/*
 * Holds a list of the user's services and mirrors it into DataContext so XAML bindings see it. The
 * constructor starts it as an empty list. GetGoodsInfo looks up goods by roid with the
 * "mall_course" type, and GetParentPage finds the enclosing Page in the visual tree.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Evaluation;
using LANTAVO.Desktop.RestfulService.Mall;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// MyServiceListControl.xaml 的交互逻辑
    /// </summary>
    public partial class MyServiceListControl : UserControl
    {
        private const string LOG_NAME = "Mall";

        public MyServiceListControl()
        {
            InitializeComponent();

            MyServiceList = new List<MyService>();
        }

        private IList<MyService> myServiceList;
        /// <summary>
        /// Assigning a new list rebinds through DataContext; adding to a List&lt;T&gt; in place
        /// raises no change notification.
        /// </summary>
        public IList<MyService> MyServiceList
        {
            get
            {
                return this.myServiceList;
            }
            set
            {
                this.myServiceList = value;
                this.DataContext = this.myServiceList;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Returns the goods on success. It logs and returns null when the call reports an
        /// exception or the response Code is "404".
        /// </summary>
        private Goods GetGoodsInfo(string roid)
        {
            var task = ServiceFactory.GoodsService.GetGoodsByRoidId(roid, "mall_course", UserSession.Current.AccessToken);
            task.Wait(5000);
            if (task.Result.ErrorException != null)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetGoodsInfoERROR") as string, task.Result.ErrorException);
                return null;
            }
            if (task.Result.Data.Code != "404")
            {
                return task.Result.Data.Goods;
            }

            LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetGoodsInfoERROR") as string, task.Result.Data.ErrMsg);

            return null;
        }

        private Page GetParentPage()
        {
            Page parentPage = null;
            DependencyObject child = VisualTreeHelper.GetParent(this);
            // Climbs from this control's parent and stops at the first Page, or returns null at
            // the root.
            while (child != null && parentPage == null)
            {
                parentPage = child as Page;
                child = VisualTreeHelper.GetParent(child);
            }
            return parentPage;
        }
    }
}
