/*
 * Builds a toolbox page of app buttons grouped by category, loads them from a tiny-app web
 * service, and opens the chosen app's link in a browser. On load it fetches categories and apps
 * after a short delay. For each category it adds a header to the side list, and a heading, a wrap
 * panel of buttons and a divider to the scrolling content. A header and its panel share the
 * category id in their registered names ("li"+id and "wp"+id), which lets a header selection
 * scroll to its panel. A click either opens a detail window or fetches the app's URL, fills in
 * user placeholders and launches it.
 */
using Microsoft.Win32;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.RestfulService.Tinyapp;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Line = System.Windows.Shapes.Line;

namespace LANTAVO.Desktop.Module.Toolbox
{
    /// <summary>
    /// ToolboxPage.xaml 的交互逻辑
    /// </summary>
    public partial class ToolboxPage : Page
    {
		private ITinyappService _tinyappService;

		private OpenBrowser _openBrowser;

		private string elearnId;

		/// <summary>
		/// Creates the browser launcher on first access and reuses it after that.
		/// </summary>
		private OpenBrowser OpenBrowser
		{
			get
			{
				if (_openBrowser == null)
				{
					_openBrowser = new OpenBrowser();
				}
				return _openBrowser;
			}
		}

		public ToolboxPage()
        {
            this.InitializeComponent();
			this.lbxCategory.SelectionChanged += this.LbxCategory_SelectionChanged;
			this.Loaded += this.ToolboxPage_Loaded;
		}

		private void LbxCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ListBoxItem listBoxItem = this.lbxCategory.SelectedItem as ListBoxItem;
			// Strips the two-letter prefix from the header name and adds "wp", so header "li3"
			// finds the panel "wp3" that the loader registered.
			WrapPanel wrapPanel = base.FindName("wp" + listBoxItem.Name.Substring(2)) as WrapPanel;
			double verticalOffset = this.v.VerticalOffset;
			Point point = new System.Windows.Point(0.0, verticalOffset);
			// Adding the current offset to the panel's viewport position gives its position in the
			// content. For example, a panel 300 px down the viewport with offset 200 is at 500,
			// and the view scrolls to 460, leaving 40 px above it.
			Point pt = wrapPanel.TransformToVisual(this.v).Transform(point);
			this.v.ScrollToVerticalOffset(pt.Y - 40.0);
		}

		private void ToolboxPage_Loaded(object sender, RoutedEventArgs e)
		{
			this._tinyappService = new TinyappService();
			// Runs the fetch 100 ms later through WindowTask.Delay. Controls are touched only
			// inside the Dispatcher.Invoke below.
			WindowTask.Delay(new Action(delegate
			{
				System.Threading.Tasks.Task<RestSharp.IRestResponse<List<TinyappCategory>>> allTinyAppCategorys = _tinyappService.GetAllTinyAppCategorys(ApplicationContext.Current.AccessToken, 
					ApplicationContext.Current.UserId, 
					ApplicationContext.Current.Language);
			    // Wait returns after at most 5000 ms, but reading Result still blocks until the
			    // request completes.
			    allTinyAppCategorys.Wait(5000);
                List<TinyappCategory> categorys= allTinyAppCategorys.Result.Data;

                // With no categories here, or no apps below, nothing is built and the page stays
                // empty.
                if (categorys == null || categorys.Count == 0)
                {
                    return;
                }
				System.Threading.Tasks.Task<RestSharp.IRestResponse<List<Tinyapp>>> allTinyApps = _tinyappService.GetAllTinyApps(
					ApplicationContext.Current.AccessToken, 
					ApplicationContext.Current.UserId, 
					ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode, 
					ApplicationContext.Current.ServiceRegion, 
					ApplicationContext.Current.Language);
			    allTinyApps.Wait(5000);
                List<Tinyapp> apps= allTinyApps.Result.Data;
				if (apps == null || apps.Count == 0)
				{
					return;
				}
				this.Dispatcher.Invoke(new Action(delegate
				{
					using (List<TinyappCategory>.Enumerator enumerator = categorys.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							TinyappCategory category = enumerator.Current;
							this.AddCategoryControl(category);
							Label label = new Label();
							label.Style = (this.TryFindResource("h3") as Style);
							label.Content = category.TinyappCategoryName;
							this.spApp.Children.Add(label);
							WrapPanel wrapPanel = new WrapPanel();
							// Apps join a category only by a matching category id, so an app whose
							// id matches no category gets no button.
							foreach (Tinyapp tinyApp in apps.Where(ba => ba.TinyappCategoryId == category.TinyappCategoryId))
							{
								// Runs only outside the "CN" region when a token and user name are
								// present. It logs the region and user name.
								if (!"CN".Equals(ApplicationContext.Current.ServiceRegion) && !string.IsNullOrEmpty(ApplicationContext.Current.AccessToken) && !string.IsNullOrEmpty(ApplicationContext.Current.UserBasicInfo.UserName))
								{
									LogHelper.OperationLog("ToolboxPage", ApplicationContext.Current.ServiceRegion + "  " + ApplicationContext.Current.UserBasicInfo.UserName);
									RegexUtil.IsZentelixEmail(ApplicationContext.Current.UserBasicInfo.UserName);
								}
								// The icon key is the file name of the icon path, and the image
								// source is TinyAppServiceSApi joined with the icon name.
								IconButton iconButton = new IconButton(Path.GetFileName(tinyApp.TinyappIconName), tinyApp.TinyappName, ApplicationParameter.TinyAppServiceSApi + tinyApp.TinyappIconName, 0, "");
								iconButton.Text = tinyApp.TinyappName;
								iconButton.Category = tinyApp.TinyappCategoryId;
								iconButton.Url = tinyApp.TinyappUrl;
								// Tag holds the app id, which Btn_Click uses to fetch the app or
								// open its details.
								iconButton.Tag = tinyApp.TinyappId;
								iconButton.Click += this.Btn_Click;
								iconButton.Style = (this.TryFindResource("iconbutton") as Style);
								wrapPanel.Children.Add(iconButton);
							}
							this.spApp.Children.Add(wrapPanel);
							string panelName = "wp" + category.TinyappCategoryId;
							wrapPanel.Name = panelName;
							// Registering the panel by name lets LbxCategory_SelectionChanged find
							// it. RegisterNameCore swaps out an earlier registration, so a
							// repeated load with the same ids does not throw.
							this.RegisterNameCore(panelName, wrapPanel);
							Line line = new Line();
							line.Style = (this.TryFindResource("spitter") as Style);
							this.spApp.Children.Add(line);
						}
						return;
					}
				}), new object[0]);
			}), 100);
		}

		private void SaveElearnLog()
		{
			try
			{
			    // Sends the elearn id that Btn_Click generated, with the service code and user
			    // name. Errors are logged and do not stop the launch.
			    var result = _tinyappService.SaveElearnLog(
				    ApplicationContext.Current.AccessToken, 
				    elearnId, 
				    ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode, 
				    ApplicationContext.Current.UserBasicInfo.UserName);
                result.Wait(5000);
			}
			catch (Exception ex)
			{
				LoggerUtils.Error("goto elearning error", ex.Message, ex);
			}
		}

		private void Btn_Click(object sender, RoutedEventArgs e)
		{
			if (!ApplicationContext.Current.IsLogin)
			{
				ScpMessageBox.Show(this.TryFindResource("LoginFirst") as string, MessageBoxImage.Asterisk);
				return;
			}
			IconButton iconButton = sender as IconButton;
			// Only buttons in category id 5 fetch and launch a URL. Buttons in any other category
			// show a detail window for their app id.
			if (iconButton.Category != 5)
			{
				new TinyappDetailWindow(iconButton.Tag.ToString()).ShowDialog();
				return;
			}
			// The prompt needs all of these: a non-"CN" region, a user name that passes the
			// RegexUtil check, and a URL containing the login path. After the prompt the launch
			// still goes ahead.
			if (!"CN".Equals(ApplicationContext.Current.ServiceRegion) && RegexUtil.IsZentelixEmail(ApplicationContext.Current.UserBasicInfo.UserName) && iconButton.Url != null && iconButton.Url.Contains("//service.vendor.example/login"))
			{
				ScpMessageBox.Show(this.TryFindResource("ZentelixItemprompt01").ToString() + iconButton.Text + this.TryFindResource("ZentelixItemprompt02").ToString(), MessageBoxImage.Asterisk);
			}
			_tinyappService = new TinyappService();
			System.Threading.Tasks.Task<RestSharp.IRestResponse<Tinyapp>> task = _tinyappService.GetTinyApp(ApplicationContext.Current.AccessToken, 
				ApplicationContext.Current.UserId, 
				iconButton.Tag.ToString());
            task.Wait(5000);
            Tinyapp tinyApp = task.Result.Data;
			// If no app or URL comes back, a fixed portal page is opened, chosen by IsCNArea.
			if (tinyApp == null || tinyApp.TinyappUrl == null)
			{
				if (ApplicationContext.Current.IsCNArea)
				{
					Process.Start("http://elearning.vendor-cn.example/");
				}
				else
				{
                    Process.Start("https://service.vendor.example/login");
				}
			}
			else
			{
				// The service reports user-info problems as these marker strings in place of a
				// URL, and each one shows its resource message.
				if (string.Equals("user Info Empty", tinyApp.TinyappUrl))
				{
					ScpMessageBox.Show(this.TryFindResource("EmptyUserInfo").ToString(), MessageBoxImage.Asterisk);
				}
				else
				{
					if (string.Equals("user Info Error", tinyApp.TinyappUrl))
					{
						ScpMessageBox.Show(this.TryFindResource("ErrorUserInfo").ToString(), MessageBoxImage.Asterisk);
					}
					else
					{
						string td_url = tinyApp.TinyappUrl;
						if (ApplicationContext.Current.IsCNArea)
						{
							// In the CN area a new GUID in "N" format (32 hex digits) is made and
							// logged first, so the #elearnId placeholder gets this id.
							this.elearnId = Guid.NewGuid().ToString("N");
							this.SaveElearnLog();
						}
						tinyApp.TinyappUrl = this.SubstitutionParameters(td_url);
						// Logs the URL as it was fetched, before placeholders are filled.
						LogHelper.OperationLog("ToolboxPage", td_url);
						string browserInfo = "";
						// When no supported browser opens the link, browserInfo is placed between
						// two resource strings.
						if (!this.OpenBrowser.OpenLinkByBrowser(tinyApp.TinyappUrl, out browserInfo))
						{
							StringBuilder stringBuilder = new StringBuilder(this.TryFindResource("NotInstallSupportBorwser1") as string);
							stringBuilder.Append(browserInfo);
							stringBuilder.Append(this.TryFindResource("NotInstallSupportBorwser2") as string);
							ScpMessageBox.Show(stringBuilder.ToString(), MessageBoxImage.Asterisk);
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills placeholders only when logged in, otherwise returns the URL unchanged. For
		/// example, "?t=#userToken&amp;l=#dwLang" with Language "en" becomes
		/// "?t=&lt;token&gt;&amp;l=en". If elearnId is still null, "#elearnId" is removed, since
		/// Replace with null deletes matches.
		/// </summary>
		private string SubstitutionParameters(string TinyappUrl)
		{
			if (ApplicationContext.Current.IsLogin)
			{
				if (TinyappUrl.Contains("#userToken"))
				{
					TinyappUrl = TinyappUrl.Replace("#userToken", ApplicationContext.Current.AccessToken);
				}
				if (TinyappUrl.Contains("#dwLang"))
				{
					TinyappUrl = TinyappUrl.Replace("#dwLang", ApplicationContext.Current.Language);
				}
				if (TinyappUrl.Contains("#userName"))
				{
					TinyappUrl = TinyappUrl.Replace("#userName", ApplicationContext.Current.UserBasicInfo.UserName);
				}
				if (TinyappUrl.Contains("#serviceCode"))
				{
					TinyappUrl = TinyappUrl.Replace("#serviceCode", ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode);
				}
				if (TinyappUrl.Contains("#elearnId"))
				{
					TinyappUrl = TinyappUrl.Replace("#elearnId", this.elearnId);
				}
			}
			return TinyappUrl;
		}

		private void AddCategoryControl(TinyappCategory category)
		{
			ListBoxItem listBoxItem = new ListBoxItem();
			// Tag keeps the category name, and the registered name "li"+id is what the selection
			// handler maps back to its panel.
			listBoxItem.Tag = category.TinyappCategoryName;
			string itemName = "li" + category.TinyappCategoryId;
			listBoxItem.Name = itemName;
			this.RegisterNameCore(itemName, listBoxItem);
			listBoxItem.Style = (this.TryFindResource("tabheader") as Style);
			this.lbxCategory.Items.Add(listBoxItem);
		}

		private void RegisterNameCore(string name, object item)
		{
			// RegisterName throws on a name already in use, so any earlier registration is removed
			// first.
			if (base.FindName(name) != null)
			{
				base.UnregisterName(name);
			}
			base.RegisterName(name, item);
		}
	}
}
