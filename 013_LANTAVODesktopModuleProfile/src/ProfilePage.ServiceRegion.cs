/*
 * Part of the profile page's code-behind: it handles service-region selection, customer and
 * product lookups, click throttling for the dynamic-sign button, the scrolling marquee, and the
 * service-rights and calendar entry points. Choosing a region writes it to the region config and
 * the application context, then reloads the main view and raises ServiceRegionChanged. The REST
 * calls are built with AsyncRequestExecuter; the ones that use ExecuteSynch set a captured flag or
 * field before the method returns. The marquee shares o_index and _outboard_imgs between its start
 * method, the storyboard's Completed handler and the mouse handlers, which all advance through the
 * same message list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.Domain.Model;
using System.Windows.Threading;
using System.Timers;
using LANTAVO.Desktop.RestfulService;
using System.Windows.Input;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.RestfulService.Issue;
using System.Threading;

using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.Core;
using KnowledgeSearch = LANTAVO.Desktop.Components.Core.KnowledgeSearch;

using LANTAVO.Common;

using LANTAVO.Desktop.RestfulService.Record;
using System.Threading.Tasks;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Core.Configuration;

using LANTAVO.Desktop.RestfulService.ServiceRegion;
using System.Windows.Media.Animation;
using LANTAVO.Desktop.Core.Services.File;
using RestSharp;

namespace LANTAVO.Desktop.Module.Profile
{
	public partial class ProfilePage : Page
	{
        #region Avoid Leftbutton DoubleClick Times
        /// <summary>
        /// ClickCount is 2 or more on the second and later clicks of a rapid sequence, so only the
        /// first click's event reaches later handlers on the route.
        /// </summary>
        private void AvoidMultiClick(object sender, MouseButtonEventArgs e)
        {
            //避免連續點擊
            if (e.ClickCount >= 2)
            {
                e.Handled = true;
            }
        }

        #endregion

		#region ServiceRegion
		/// <summary>
		/// Reports whether currentServiceRegion is in the list, and returns through the out
		/// parameter the region of the item flagged IsDefault. With several defaults, the last one
		/// seen before the loop stops wins.
		/// </summary>
		private bool CheckServiceRegionCurrentItem(IList<ServiceRegionInfo> serviceRegionInfoList, string currentServiceRegion, out string defaultServiceRegion)
		{
			bool hasCurrentItem = false;
			defaultServiceRegion = null;
			foreach (var sr in serviceRegionInfoList)
			{
				if (sr.IsDefault)
				{
					defaultServiceRegion = sr.Region;
				}
				if (sr.Region == currentServiceRegion)
				{
					hasCurrentItem = true;
					if (!string.IsNullOrWhiteSpace(defaultServiceRegion))
					{
						// The loop stops early only when the current region has been found and a
						// default is already known. If the default comes after the current item,
						// scanning goes on. For example, with list [TW, CN(default)] and current
						// TW, the loop continues to CN and returns true with default CN.
						break;
					}
				}
			}
			return hasCurrentItem;
		}

		/// <summary>
		/// Replaces each item's RegionDisplayName with the localized resource named by its
		/// DisplayLanguageKey. Items whose resource is missing or blank keep their old name.
		/// </summary>
		private void ReloadServiceRegionDisplayValue(IList<ServiceRegionInfo> serviceRegionList, bool reLoadItem = false)
		{
			if (serviceRegionList == null)
				return;

			foreach (var sr in serviceRegionList)
			{
				string displayName = TryFindResource(sr.DisplayLanguageKey) as string;
				if (!string.IsNullOrWhiteSpace(displayName))
				{
					sr.RegionDisplayName = displayName;
				}
			}
			if (reLoadItem)
			{
				// Setting ItemsSource to null and back makes the list rebuild its items with the
				// new names. Resetting ItemsSource clears the selection, which is why
				// SelectedValue is saved first and restored afterwards.
				var itemSource = lstServiceRegion.ItemsSource;
				var selectedValue = lstServiceRegion.SelectedValue;
				lstServiceRegion.ItemsSource = null;
				lstServiceRegion.ItemsSource = itemSource;
				lstServiceRegion.SelectedValue = selectedValue;
			}
		}

		private void lstServiceRegion_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var appCurrent = ApplicationContext.Current;
			var currentServiceRegion = appCurrent.ServiceRegion;
			var selectedServiceRegion = lstServiceRegion.SelectedItem as ServiceRegionInfo;

			if (selectedServiceRegion == null)
				return;

			string selectedRegion = null;
			// selectedRegion is assigned only when the first comparison is false, because ||
			// short-circuits. Selecting the region already in use, or an item with a blank region,
			// changes nothing.
			if (currentServiceRegion == selectedServiceRegion.Region || string.IsNullOrWhiteSpace(selectedRegion = selectedServiceRegion.Region))
				return;

			selectedServiceRegion.IsSelected = true;
			txtServiceRegion.Text = selectedServiceRegion.RegionDisplayName;

			//重新设定用户选择的地区
			var serviceRegionConfig = ServiceRegionConfigSrv.Read();
			serviceRegionConfig.ServiceRegion = selectedRegion;
			ServiceRegionConfigSrv.Write(serviceRegionConfig);

			PopServiceRegion.IsOpen = false;

			appCurrent.ServiceRegion = selectedRegion;
			appCurrent.PersistUserSession();

			InitLantavoMain();
			if (ServiceRegionChanged != null)
				ServiceRegionChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Pushes the list's SelectedValue into the shell config when it differs from the stored
		/// value, then refreshes the IsSelected flags and sends the region to the server. Nothing
		/// happens when the selection is null, blank, or already stored.
		/// </summary>
		private void FixServiceRegion()
		{
			var selectedItem = lstServiceRegion.SelectedValue;
			var strSelectedItem = string.Empty;
			if (selectedItem != null)
			{
				if (!string.IsNullOrWhiteSpace(strSelectedItem = selectedItem.ToString()))
				{
					var shellConfigSrv = ShellConfigSrv;
					var shellConfig = shellConfigSrv.Read();
					if (shellConfig.ServiceRegion != strSelectedItem)
					{
						shellConfig.ServiceRegion = strSelectedItem;
						shellConfigSrv.Write(shellConfig);

						SetListSelectedItem();

						UpdateServiceRegion(strSelectedItem);
					}
				}
			}
		}

		/// <summary>
		/// Sends the region to the user service without blocking, and only when logged in. The
		/// outcome is only logged: a null response, a code other than "0", or a transport error
		/// each add a suffix to the same log text. For example, a reply with code "5" logs
		/// "&lt;userId&gt; update service region &lt;region&gt; fail, code is 5".
		/// </summary>
		private void UpdateServiceRegion(string serviceRegion)
		{
			var appCurrent = ApplicationContext.Current;
			if (!appCurrent.IsLogin)
				return;
			var userId = appCurrent.UserId;
			string errorMsg = null;
			StringBuilder sbLogContent = new StringBuilder(userId);
			sbLogContent.Append(" update service region ");
			sbLogContent.Append(serviceRegion);
			new AsyncRequestExecuter<SimpleResponse>()
				.ConfigureRequest(_userService.UpdateUserServiceRegion(userId, serviceRegion, appCurrent.AccessToken))
				.UseResponseHander((SimpleResponse res) =>
				{
					if (res == null)
					{
						sbLogContent.Append(" fail, response is empty.");
						LogHelper.ExceptionLog(LOG_NAME, sbLogContent.ToString(), new StackTrace().ToString());
						return;
					}
					string retCode = res.Code;
					if (retCode != "0")
					{
						sbLogContent.Append(" fail, code is ");
						sbLogContent.Append(retCode);
						LogHelper.ExceptionLog(LOG_NAME, sbLogContent.ToString(), res.ErrMsg);
					}
				})
				.Error((IRestResponse<SimpleResponse> response) =>
				{
					StringBuilder sb = new StringBuilder();
					var ex = response.ErrorException;
					if (ex != null)
					{
						sb.AppendLine(ex.ToString());
					}
					sb.Append(response.Content);
					// errorMsg comes from the general error analysis when it recognizes the
					// response, and otherwise from the UpdateServiceRegionFail resource.
					if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, TryFindResource("UpdateServiceRegion") as string))
					{
						errorMsg = TryFindResource("UpdateServiceRegionFail") as string;
					}
					sbLogContent.Append(errorMsg);
					LogHelper.ExceptionLog(LOG_NAME, sbLogContent.ToString(), sb.ToString());
				})
				.SetRetryHandler(3, () => _userService.UpdateUserServiceRegion(userId, serviceRegion, appCurrent.AccessToken))
				.Execute();
		}

		private void ChooseServiceRegion()
		{
			// Closing the popup before opening it makes it open again even when IsOpen was already
			// true, since setting the same value again has no effect.
			PopServiceRegion.IsOpen = false;
			PopServiceRegion.IsOpen = true;
			SetListSelectedItem();
		}

		/// <summary>
		/// Marks the item whose Region equals the application context's region as selected and
		/// clears the flag on all others. Items that are not ServiceRegionInfo are skipped.
		/// </summary>
		private void SetListSelectedItem()
		{
			foreach (var item in lstServiceRegion.Items)
			{
				var sr = item as ServiceRegionInfo;
				if (sr == null)
					continue;

				if (sr.Region == ApplicationContext.Current.ServiceRegion)
				{
					sr.IsSelected = true;
				}
				else
				{
					sr.IsSelected = false;
				}
			}
		}
		#endregion

		private void imgChooseServiceRegion_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			ChooseServiceRegion();
		}

		private void txtServiceRegion_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			ChooseServiceRegion();
		}

		/// <summary>
		/// Blocks until the product list is fetched, then sets newProductInfo. It becomes the first
		/// product when productCode matches none of them, or null when one matches. For example,
		/// with products [A, B]: productCode B gives null, and productCode C gives A. On an empty
		/// list or an error, newProductInfo keeps its previous value. productCode must not be null,
		/// since Equals is called on it.
		/// </summary>
		private void CheckNorvazaContact(string productCode)
		{
			ICustomerProductService customerProductSrv = new CustomerProductService();
			ProductInfo firstProductInfo = null;
			new AsyncRequestExecuter<List<ProductInfo>>()
				.ConfigureRequest(customerProductSrv.GetProductInfos(ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode, ""))
				.UseResponseHander((List<ProductInfo> res) =>
				{
					if (res == null || res.Count == 0)
					{
						LogHelper.ExceptionLog(LOG_NAME, ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode + " get product infos fail, response is empty.", new StackTrace().ToString());
						return;
					}
					foreach (var productInfo in res)
					{
						if (firstProductInfo == null)
						{
							// Assigned once, on the first element, so a later match can clear
							// newProductInfo and stop the handler with return.
							newProductInfo = firstProductInfo = productInfo;
						}
						if (productCode.Equals(productInfo.ProductCode))
						{
							newProductInfo = null;
							return;
						}
					}
				})
				.Error((response) =>
				{
					StringBuilder sb = new StringBuilder();
					var ex = response.ErrorException;

					if (ex != null)
					{
						sb.AppendLine(ex.ToString());
					}
					sb.Append(response.Content);
					LogHelper.ExceptionLog(LOG_NAME, ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode + " get product infos error.", sb.ToString());
				})
				.ExecuteSynch(true);
		}

		/// <summary>
		/// Returns true only when the reply has code "0" and a non-null CustomerBasicInfo. The
		/// request is built from the application context's token and user id, while the userId and
		/// productCode arguments feed the log text; productCode is also sent with the request. The
		/// synchronous execution with a 5000 ms timeout guarantees that isSuccess is final at
		/// return.
		/// </summary>
		public bool GetCustomerBasicInfo(string token, string userId, string productCode)
		{
			var appCurrent = ApplicationContext.Current;
			StringBuilder sbContentLog = new StringBuilder("userId:");
			sbContentLog.Append(userId);
			sbContentLog.Append(" productCode:");
			sbContentLog.Append(productCode);
			sbContentLog.Append(" get customer basic info");
			bool isSuccess = false;
			new AsyncRequestExecuter<CustomerInfoGetResponse>()
				.SetRequestTimeOut(5000)
				.ConfigureRequest(_customerService.GetCustomerInfoByUserId(appCurrent.AccessToken, appCurrent.UserId, productCode, appCurrent.Language))
				.UseResponseHander((CustomerInfoGetResponse res) =>
				{
					if (res == null)
					{
						sbContentLog.Append(" fail, response is empty.");
						LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(), new StackTrace().ToString());
						return;
					}
					string retCode = res.Code;
					if (retCode != "0")
					{
						sbContentLog.Append(" fail, code is ");
						sbContentLog.Append(retCode);
						LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(), res.ErrMsg);
						return;
					}
					var customerBasicInfo = res.CustomerBasicInfo;
					if (customerBasicInfo == null)
					{
						sbContentLog.Append(" fail, customer basic info is empty.");
						LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(), res.ErrMsg);
						return;
					}
					var shellConfigSrv = ShellConfigSrv;
					var shellConfig = shellConfigSrv.Read();
					// The shell config receives the service code and product category before the
					// context is updated and the session persisted. ProductInfo must therefore be
					// non-null here.
					shellConfig.ServiceCode = customerBasicInfo.CustomerServiceCode;
					shellConfig.ProductType = customerBasicInfo.ProductInfo.ProductCategory;
					shellConfigSrv.Write(shellConfig);
					appCurrent.CustomerBasicInfo = customerBasicInfo;
					appCurrent.PersistUserSession();
					isSuccess = true;
				})
				.Error((response) =>
				{
					StringBuilder sb = new StringBuilder();
					var ex = response.ErrorException;
					if (ex != null)
					{
						sb.AppendLine(ex.ToString());
					}
					sb.Append(response.Content);
					sbContentLog.Append(" error.");
					LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(), sb.ToString());
				})
				.ExecuteSynch(true);
			return isSuccess;
		}

		/// <summary>
		/// Unlike the other calls in this class, success here requires the response code "3"; any
		/// other code is logged as a failure and returns false.
		/// </summary>
		private bool SaveDefaultProductInfo(string userId, string ProductCode)
		{
			StringBuilder sbContentLog = new StringBuilder("userId:");
			sbContentLog.Append(userId);
			sbContentLog.Append(" productCode:");
			sbContentLog.Append(ProductCode);
			sbContentLog.Append(" save default product info");
			bool isSuccess = false;
			new AsyncRequestExecuter<ResponseBase>()
				.ConfigureRequest(UserProductSrv.SaveDefaultProductInfo(userId, ProductCode))
				.UseResponseHander((ResponseBase res) =>
				{
					if (res == null)
					{
						sbContentLog.Append(" fail, response is empty.");
						LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(), new StackTrace().ToString());
						return;
					}
					string retCode = res.Code;
					if (retCode != "3")
					{
						sbContentLog.Append(" fail, code is ");
						sbContentLog.Append(retCode);
						LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(), res.ErrMsg);
						return;
					}
					isSuccess = true;
				})
				.Error((response) =>
				{
					StringBuilder sb = new StringBuilder();
					var ex = response.ErrorException;
					if (ex != null)
					{
						sb.AppendLine(ex.ToString());
					}
					sb.Append(response.Content);
					sbContentLog.Append(" error.");
					LogHelper.ExceptionLog(LOG_NAME, sbContentLog.ToString(), sb.ToString());
				})
				.ExecuteSynch(true);
			return isSuccess;
		}
		private void DynamicSign_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The button stays disabled during the handler. Every exit path restarts the timer,
			// which re-enables it after two seconds, so a burst of clicks opens the search once.
			StopAvoidMultiClickTimer(_dynamicSignAvoidMultiClickTimer);
			DynamicSign.IsEnabled = false;

			var appCurrent = ApplicationContext.Current;
			var checkCustomerStateReslut = appCurrent.CheckCustomerState(false);

			// CheckCustomerState returns a non-empty message when the customer may not proceed;
			// the message is shown and the search is skipped.
			if (!string.IsNullOrWhiteSpace(checkCustomerStateReslut))
			{
				ScpMessageBox.Show(checkCustomerStateReslut, MessageBoxImage.Exclamation);
				StartAvoidMultiClickTimer(ref _dynamicSignAvoidMultiClickTimer, () => { DynamicSign.IsEnabled = true; });
				return;
			}
			if (string.IsNullOrWhiteSpace(appCurrent.CustomerBasicInfo.ProductInfo.ProductCode))
			{
				ScpMessageBox.Show(TryFindResource("BindERPFirst") as string, MessageBoxImage.Exclamation);
				StartAvoidMultiClickTimer(ref _dynamicSignAvoidMultiClickTimer, () => { DynamicSign.IsEnabled = true; });
				return;
			}

			RecordLogWriteHelper.AddOperationLog("KcDynamic", OperateType.ClickMessageOpen.ToString(), LOG_NAME, null, true);

			UserInfoParameter parameter;
			SetUserInfoParameter(out parameter);

			// The region argument is "CN" only when _serviceRegion is exactly "CN". Every other
			// value, including null, is passed as "TW".
			knowledgeSearchCore.Run(KnowledgeSourceType.ExternalLinked, KnowledgeSearch.ModuleType.Bulletin, _accessToken, KnowledgeSearch.OpenType.ByBulletin, "", "", "", "", parameter,_serviceRegion == "CN" ? "CN":"TW", "scp_session");

			StartAvoidMultiClickTimer(ref _dynamicSignAvoidMultiClickTimer, () =>
			{
				DynamicSign.IsEnabled = true;
			});
		}

		/// <summary>
		/// Creates the timer on first use and stores it through the ref parameter in the caller's
		/// field. Later calls reset the interval to two seconds and start it again. The unlock
		/// action given on later calls is not used; the timer keeps the action it was created with.
		/// </summary>
		private void StartAvoidMultiClickTimer(ref DispatcherTimer sourceTimer, System.Action unLockerAction)
		{
			var tmr = sourceTimer;
			if (tmr == null)
			{
				sourceTimer = tmr = CreateAvoidMultiClickTimer(unLockerAction);
			}
			else
			{
				tmr.Interval = TimeSpan.FromSeconds(2);
			}
			tmr.Start();
		}

		private DispatcherTimer CreateAvoidMultiClickTimer(Action unLockerAction)
		{
			// The tick handler does not stop the timer, so the unlock action runs on every
			// two-second interval until StopAvoidMultiClickTimer is called.
			return new DispatcherTimer(
				TimeSpan.FromSeconds(2)
				, DispatcherPriority.Input
				, (ss, ee) =>
				{
					if (unLockerAction != null)
						unLockerAction();
				}
				, this.Dispatcher);
		}

		private void StopAvoidMultiClickTimer(DispatcherTimer sourceTimer)
		{
			var tmr = sourceTimer;
			if (tmr == null)
				return;

			tmr.Stop();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{

		}

		private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
			// Exceptions from Dispose are swallowed. The field is set to null so that a later
			// unload finds nothing to dispose.
			try
			{
				if (kcDynamicTask != null)
					kcDynamicTask.Dispose();
				kcDynamicTask = null;
			}
			catch { }
		}

		#region 零售看板日曆

		private void txtCaldatroView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			OpenCaldatroViewCore();
		}

		private void imgCaldatroView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			OpenCaldatroViewCore();
		}

		/// <summary>
		/// Shared by the text and image click handlers. The calendar window opens only when
		/// CheckCustomerState returns no message, and it takes the session's service code and the
		/// page's user, role and token.
		/// </summary>
		private void OpenCaldatroViewCore()
		{
			var checkCustomerStateReslut = ApplicationContext.Current.CheckCustomerState(false);

			if (!string.IsNullOrWhiteSpace(checkCustomerStateReslut))
			{
				ScpMessageBox.Show(checkCustomerStateReslut, MessageBoxImage.Exclamation);
				return;
			}
			var userName = ApplicationContext.Current.UserBasicInfo.UserName;
			var reportCalendar = new ReportCalendarSelectWindow(UserSession.Current.ServiceCode, this.ParentWindow, _userId, _role, _accessToken, userName);
			reportCalendar.ShowWindow();
		}

		#endregion

		#region 跑馬

		/// <summary>
		/// Requires a non-empty _horseRaceLampOutMessageList, since it reads index 0. Each call
		/// adds two key frames, adds the animation to the storyboard and subscribes Completed once
		/// more, so the method is meant to run once per page.
		/// </summary>
		private void InitOutDateMessage()
		{
			o_index = 0;
			txtOutOfMessage.Text = _horseRaceLampOutMessageList[o_index];
			canvaMessage.ToolTip = _horseRaceLampOutMessageList[o_index];
			txtOutOfMessage.Tag = _horseRaceLampOutMessageList[o_index];
			Storyboard.SetTarget(this._outMessageAnimation, this.spcanva3);
			//这个动画只是相对横坐标做动画，所以将动画target改成横坐标
			Storyboard.SetTargetProperty(this._outMessageAnimation, new PropertyPath("(Canvas.Left)"));
			_outMessageAnimation.KeyFrames.Add(_k1_img1);
			_outMessageAnimation.KeyFrames.Add(_k2_img1);
			_outboard_imgs.Children.Add(_outMessageAnimation);
			_outboard_imgs.FillBehavior = System.Windows.Media.Animation.FillBehavior.HoldEnd;    //停在动画最后一帧
			//背景滚动速度
			_outboard_imgs.Duration = TimeSpan.FromSeconds(10);
			_outboard_imgs.Completed += new EventHandler(outboard_imgs_Completed);
			this.canvaMessage.Cursor = Cursors.Hand;
			this.bdHorseRaceLamp.Cursor = Cursors.Hand;
			_outboard_imgs.Begin();
		}

		//动画委托的方法
		private void outboard_imgs_Completed(object sender, EventArgs e)
		{
			o_index = (o_index == _horseRaceLampOutMessageList.Count - 1) ? 0 : o_index + 1;
			txtOutOfMessage.Text = _horseRaceLampOutMessageList[o_index];
			canvaMessage.ToolTip = _horseRaceLampOutMessageList[o_index];
			txtOutOfMessage.Tag = _horseRaceLampOutMessageList[o_index];
			_outboard_imgs.Begin();
		}

		#endregion

		#region  mouse enter/leave
		/// <summary>
		/// Restores the text style, then restarts scrolling after a three-second delay on a worker
		/// thread. The update is marshalled back through the Dispatcher because the controls belong
		/// to the UI thread. With an empty list it returns early, since the index arithmetic would
		/// otherwise read position 0 or -1.
		/// </summary>
		private void canvaMessage_MouseLeave(object sender, MouseEventArgs e)
		{
			txtOutOfMessage.Foreground = _marqueeHighlighForeground;
			txtOutOfMessage.TextDecorations = null;
			if (_horseRaceLampOutMessageList.Count == 0)
				return;
			Task.Factory.StartNew(() =>
			{
				Thread.Sleep(3000);
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					o_index = (o_index == _horseRaceLampOutMessageList.Count - 1) ? 0 : o_index + 1;
					txtOutOfMessage.Text = _horseRaceLampOutMessageList[o_index];
					canvaMessage.ToolTip = _horseRaceLampOutMessageList[o_index];
					txtOutOfMessage.Tag = _horseRaceLampOutMessageList[o_index];
					_outboard_imgs.Begin();
				}));
			});
		}

		/// <summary>
		/// Stopping the storyboard on every move holds the message still and underlined while the
		/// pointer is over it; the leave handler restarts it.
		/// </summary>
		private void canvaMessage_MouseMove(object sender, MouseEventArgs e)
		{
			txtOutOfMessage.Foreground = _marqueeHighlighForeground;
			txtOutOfMessage.TextDecorations = TextDecorations.Underline;
			_outboard_imgs.Stop();
		}

		#endregion

		#region 公告

		private void bgVote_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var brd = sender as Border;
			if (brd != null)
			{
				// The Border's Tag must be set, since ToString is called on it without a null
				// check.
				CheckVoteActivity(brd.Tag.ToString());
			}
		}

		#endregion

		#region 服務權益

		/// <summary>
		/// The service-rights entry is shown only in region "CN" and only for the listed product
		/// codes. Code "08" shows it only when CheckAgent returns false. Every other case collapses
		/// it.
		/// </summary>
		private void CheckServiceRights(string serviceCode, string productCode)
		{
			if (UserSession.Current.ServiceRegion == "CN")
			{
				if ("37" == productCode || "165" == productCode || "06" == productCode || "100" == productCode || "164"== productCode || "194"== productCode) 
				{
					borServiceRights.Visibility = Visibility.Visible;
				}
				else if ("08" == productCode)
				{
					// CheckAgent is called synchronously here, so the visibility is known when
					// this method returns.
					bool IsSCP = IssueAgentHelper.CheckAgent(serviceCode, productCode, _accessToken);
					if (!IsSCP)
					{
						borServiceRights.Visibility = Visibility.Visible;
					}
					else
					{
						borServiceRights.Visibility = Visibility.Collapsed;
					}
				}
				else
				{
					borServiceRights.Visibility = Visibility.Collapsed;
				}
			}
			else
			{
				borServiceRights.Visibility = Visibility.Collapsed;
			}
		}

		private void borServiceRights_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Modal dialog. Only a true result acts, and SelectType chooses the branch; any other
			// type, or a cancelled dialog, does nothing.
			ServiceRightsSelectWindow serviceRightsSelectWin = new ServiceRightsSelectWindow(Window.GetWindow(this));
			bool? result = serviceRightsSelectWin.ShowDialog();
			if (result == true)
			{
				var selectType = serviceRightsSelectWin.SelectType;
				if ("ServiceRights".Equals(selectType))
				{
					var product = ApplicationContext.Current.CustomerBasicInfo.ProductInfo;
					// The URL is the configured base address with "/serviceRights" appended.
					// OpenLinkByBrowser reports through its return value whether a browser was
					// launched.
					var serviceUrl = string.Concat(ApplicationParameter.EsYgjZentelixcloud, "/serviceRights");
					string browserInfo = "";
					bool isOpenByBrowser = OpenBrowser.OpenLinkByBrowser(serviceUrl, out browserInfo);

					if (!isOpenByBrowser)//(如果没有)弹出提示框:"没有安装支援HTML5,SVG,Canvas标准画图的浏览器!"
					{
						StringBuilder sb = new StringBuilder(TryFindResource("NotInstallSupportBorwser1") as string);
						// browserInfo is filled by OpenLinkByBrowser and placed between the two
						// resource strings in the message.
						sb.Append(browserInfo);
						sb.Append(TryFindResource("NotInstallSupportBorwser2") as string);
						ScpMessageBox.Show(sb.ToString(), MessageBoxImage.Asterisk);
					}

					// The operation log is written whether or not the browser opened.
					RecordLogWriteHelper.AddOperationLog("productCode:" + product.ProductCode, OperateType.OpenServiceRights.ToString(), LOG_NAME, null, true);
				}
				else if ("ERPUseRecord".Equals(selectType))
				{
					ERPBenefitUsageRecordWindow eRPBenefitUsageRecordWindow = new ERPBenefitUsageRecordWindow(Window.GetWindow(this));
					eRPBenefitUsageRecordWindow.ShowDialog();
				}
			}
		}

		#endregion
	}
}
