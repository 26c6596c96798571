/*
 * Finishes a rebind. Two seconds after the page loads, it makes the stored old user the current
 * user and re-authorizes the stored WeChat identity. When authorization returns data within five
 * seconds, it sets up the login user info and, if customer info exists, saves service code, Eid,
 * Sid and product type to the shell config. In every case it then subscribes to chat, records the
 * login, raises the logged-in event and fires RefreshClicked.
 */
using LANTAVO.Desktop.Components.Core;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using LANTAVO.Desktop.Communication;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Enums;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.Shell.Commands;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Common;
using System.Windows.Threading;
using LANTAVO.Desktop.RestfulService.Authentication.Implement;

namespace LANTAVO.Desktop.Shell.Account.Bind.VerifyCodeChannel
{
    public partial class RebindSuccessPage : CNavPage
    {
        private Window _parentWindow;
        /// <summary>
        /// Resolved on first use because Window.GetWindow only finds a window once the page is
        /// attached. A null result is not cached, so the lookup is retried.
        /// </summary>
        private Window ParentWindow
        {
            get
            {
                if (_parentWindow == null)
                {
                    _parentWindow = Window.GetWindow(this);
                }
                return _parentWindow;
            }
        }

        public RebindSuccessPage()
        {
            InitializeComponent();
            Loaded += RebindSuccessPage_Loaded;
        }

        private void RebindSuccessPage_Loaded(object sender, RoutedEventArgs e)
        {
            // A plain thread waits two seconds so the success page stays visible, then runs all
            // the work on the UI thread through Dispatcher.Invoke.
            var task = new Thread(
               () =>
               {
                   Thread.Sleep(2000);
                   Dispatcher.Invoke(new System.Action(() =>
                   {
                       // Both the "oldUserBasicInfo" and "wechatUserInfo" application properties
                       // must be set before this page loads.
                       UserBasicInfo loginUserBaiscInfo = Application.Current.Properties["oldUserBasicInfo"] as UserBasicInfo;
                       ApplicationContext context = ApplicationContext.Current;
                       // The chained assignment sets context.UserId and keeps the same id in a
                       // local for the login record.
                       var userId = context.UserId = loginUserBaiscInfo.UserId;
                       context.UserBasicInfo = loginUserBaiscInfo;
                       WechatUserInfo oldLinkUserInfo = Application.Current.Properties["wechatUserInfo"] as WechatUserInfo;
                       var taskWechatAuthorize = new WechatAuthorizeService().ManualAuthorize(oldLinkUserInfo.Openid);
                       // Blocks the UI thread for up to 5 seconds; if the task is still running,
                       // Result is not read.
                       var authorizeCompleted = taskWechatAuthorize.Wait(5000);
                       // Login info and config are updated only when the task finished in time,
                       // has no exception and returned a response. Otherwise those steps are
                       // skipped and the code goes on to the rest.
                       if (authorizeCompleted && taskWechatAuthorize.Exception == null && taskWechatAuthorize.Result != null)
                       {
                           var wechatUserInfo = taskWechatAuthorize.Result.Data;
                           if (wechatUserInfo != null)
                           {
                               var eid = wechatUserInfo.Eid;
                               var sid = wechatUserInfo.Sid;

                               var command = new CommandBase();
                               command.InitLoginUserInfo(EnumUserType.WechatMP, wechatUserInfo.AccessToken, wechatUserInfo.UserId, wechatUserInfo.CustomerCode, eid, sid);

                               // The config is written only when customer info is present;
                               // ProductType keeps its stored value when ProductInfo is null.
                               if (context.CustomerBasicInfo != null)
                               {
                                   IConfigFileService<ShellConfig> configService = new ShellConfigService();
                                   var config = configService.Read();
                                   config.ServiceCode = context.CustomerBasicInfo. CustomerServiceCode;
                                   config.Eid = eid;
                                   config.Sid = sid;
                                   if (context.CustomerBasicInfo.ProductInfo != null)
                                   {
                                       config.ProductType = context.CustomerBasicInfo.ProductInfo.ProductType;
                                   }
                                   configService.Write(config);
                               }
                           }
                       }
                       // This step and the rest run whether or not WeChat authorization succeeded.
                       MessageCenter.SubscribeManager.SubscribeChat(ParentWindow, "scp_session");//订阅聊天消息
                        LoginLogoutRecordManager.Instance.AddLoginRecord(userId, context.DeviceId);

                       ApplicationContext.Current.RaiseLoggedIn();
                       RefreshClicked.Invoke(this, new EventArgs());
                   }));
               });
            task.Start();
        }
    }
}
