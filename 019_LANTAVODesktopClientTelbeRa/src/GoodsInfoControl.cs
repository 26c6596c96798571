/*
 * Base for product cards. Setting Goods to a different object stores it and immediately calls the
 * subclass's InitData, so subclasses build their display from Goods. The class provides helpers
 * over services from ServiceFactory: a blocking purchase check, navigation to a detail page chosen
 * by org_RTK, and a background evaluation-summary load. Every service call passes the current
 * session's access token. NavigationService must be assigned before ViewDetail can navigate.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.Mall;
using LANTAVO.Desktop.Core.Session;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Record;
using System.Threading.Tasks;
using LANTAVO.Desktop.RestfulService.Evaluation;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    public abstract class GoodsInfoControl : UserControl
    {
        private const string LOG_NAME = "GoodsInfoControl";

        private RestfulService.Mall.Goods goods;

        public GoodsInfoControl()
        {
            this.Loaded += GoodsInfoControl_Loaded;
        }

        #region 初始化数据

        private void GoodsInfoControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        protected abstract void InitData();

        #endregion

        public RestfulService.Mall.Goods Goods 
        {
            get { return goods; }
            set 
            {
                // The check compares references, so assigning the same object again does not
                // reload. InitData runs synchronously on the caller's thread.
                if (value != goods)
                {
                    goods = value;
                    InitData();
                }
            }
        }

        protected IGoodsService GoodsService
        {
            get
            {
                // The service is read from the factory on each access and is not cached here.
                return ServiceFactory.GoodsService;
            }
        }

        public NavigationService NavigationService { get; set; }        

        /// <summary>
        /// 检查是否已购
        /// </summary>
        /// <returns></returns>
        protected bool CheckIsPurchase()
        {
            // Without a user id, no request is sent and the method returns false.
            if (!string.IsNullOrEmpty(UserSession.Current.UserId))
            {
                var task = GoodsService.CheckIsPurchaseGoods(Goods.GoodsId, UserSession.Current.ServiceCode, UserSession.Current.AccessToken);
                // The boolean from Wait is ignored, so reading task.Result afterwards blocks until
                // the task finishes.
                task.Wait(5000);
                if (task.Result.ErrorException != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("CheckIsPurchaseERROR") as string, task.Result.ErrorException);
                    return false;
                }
                else if (task.Result.Data.Code != "404")
                {
                    // Only the Paid state counts as bought; any other order state
                    // returns false.
                    if (Convert.ToInt32(task.Result.Data.Data) == (int)OrderStatus.Paid)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // The 404 branch logs the error message and falls through to return false.
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("CheckIsPurchaseERROR") as string, task.Result.Data.ErrMsg);
                }
            }
            return false;
        }

        protected virtual void ViewDetail(object data)
        {
            if (data == null)
            {
                return;
            }

            // The page is looked up by org_RTK. A null page means nothing is logged or navigated.
            var page = ServiceFactory.PageManager.RetrievePage(Goods.org_RTK);            
            if (page != null)
            {
                RecordLogWriteHelper.AddOperationLog("SalesOrder", OperateType.GoodsClicked.ToString(), LOG_NAME, null, false);
                // The detail page receives the goods as its DataContext and the subclass's detail
                // object in its Tag.
                page.DataContext = Goods;
                page.Tag = data;
                NavigationService.Navigate(page);
            }
        }

        protected virtual void LoadtEvaluationSummary(Action<RestfulService.Evaluation.EvaluationSummary> action)
        {
            // The request runs on a thread-pool task, and the action is invoked on that same
            // thread, so callers must marshal UI work themselves.
            Task.Factory.StartNew(() =>
            {
                // The empty string and 7 are passed through as given, along with the goods id as
                // text.
                var task = ServiceFactory.EvaluationService.GetEvaluationSummary(UserSession.Current.AccessToken, "", 7, Goods.GoodsId.ToString());
                task.Wait(5000);
                var data = task.Result.Data;
                if (data != null)
                {
                    action(data);
                }
            });
        }
    }
}
