/*
 * Sets up the issue form at run time and runs the scrolling announcement strip above it. On load,
 * CWindow_Loaded calls its loaders in a fixed order. LoadT then reshapes the form for products
 * that checkTProduct accepts, filling the environment choices from an enum and the ERP system and
 * program code choices from two remote requests. Choosing a program code, from the combo or by
 * typing, selects the system code that matches its first four or three characters. The strip
 * fetches ads, scrolls each title with one shared storyboard, steps n_index through
 * _horseRaceLampAdList, and on click records a read and opens the ad link.
 */
using LANTAVO.Desktop.Components.AutoCompleteTextBox;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.WPF.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Forms.Integration;
using RestSharp;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Common;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Client.Issue
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : WindowBase
    {     
        /// <summary>
        /// 获取跑马灯图片列表
        /// </summary>
        private void InitHorseRaceLampAnn()
        {
            // The list is cleared first so that the hover and click handlers find no ads until
            // this request succeeds; their Count checks then return early.
            _horseRaceLampAdList.Clear();
            // Asks for the ads of the IssueLamp area using the session region, token, user and
            // service code. The success handler switches to the Dispatcher before it touches any
            // control.
            new AsyncRequestExecuter<AdsPublishedGetResponse>()
                .ConfigureRequest(_announcementService.GetEscloudAds(_serviceRegion, AdLaunchArea.IssueLamp.ToString(), _accessToken, _userId, _serviceCode))
                .UseResponseHander(
                  (res) =>
                  {
                      this.Dispatcher.BeginInvoke(new Action(() =>
                      {
                          // A null response, a null list or an empty list all end in the else
                          // branch, which hides the strip and sets the main panel's top margin to
                          // 0 instead of 36.
                          if (res != null && res.Ads != null && res.Ads.Count > 0)
                          {
                              _horseRaceLampAdList = res.Ads;
                              // Starts at the first ad. The title, the tooltip and the Tag always
                              // show the same entry, and the click handler reads the ad back from
                              // the Tag.
                              n_index = 0;
                              this.labcanva1.Text = _horseRaceLampAdList[n_index].AdTitle;
                              this.canva1.ToolTip = _horseRaceLampAdList[n_index].AdTitle;
                              this.labcanva1.Tag = _horseRaceLampAdList[n_index];
                              // The animation drives the attached Canvas.Left property of
                              // spcanva1, so spcanva1 must sit inside a Canvas for the scroll to
                              // show.
                              Storyboard.SetTarget(_horseRaceLampAnimation, this.spcanva1);
                              Storyboard.SetTargetProperty(_horseRaceLampAnimation, new PropertyPath("(Canvas.Left)"));
                              // The title moves from Left 800 to Left 0 over 10 seconds. The
                              // storyboard lasts 15 seconds and HoldEnd keeps the end value, so
                              // each title rests at 0 for 5 seconds before Completed fires.
                              LinearDoubleKeyFrame startFrame = new LinearDoubleKeyFrame(800, KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0)));
                              LinearDoubleKeyFrame endFrame = new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(new TimeSpan(0, 0, 10)));
                              _horseRaceLampAnimation.KeyFrames.Add(startFrame);
                              _horseRaceLampAnimation.KeyFrames.Add(endFrame);
                              _storyboard_imgs.Children.Add(_horseRaceLampAnimation);
                              _storyboard_imgs.FillBehavior = FillBehavior.HoldEnd;
                              _storyboard_imgs.Duration = new TimeSpan(0, 0, 0, 0, 15000);
                              // Completed is what moves the strip to the next ad. It is wired only
                              // here, after the list is known to have at least one ad.
                              _storyboard_imgs.Completed += Storyboard_imgs_Completed;
                              this.canva1.Cursor = this.bdHorseRaceLamp.Cursor = System.Windows.Input.Cursors.Hand;
                              _storyboard_imgs.Begin();
                              this.spHorse.Visibility = Visibility.Visible;
                              // The 36-unit top margin makes room for the visible strip. The else
                              // branch and the error handler below both set it back to 0.
                              this.spMain.Margin = new Thickness(0, 36, 0, 50);
                          }
                          else
                          {
                              this.labcanva1.Text = "";
                              this.canva1.Cursor = this.bdHorseRaceLamp.Cursor = System.Windows.Input.Cursors.Arrow;
                              this.spHorse.Visibility = Visibility.Collapsed;
                              this.spMain.Margin = new Thickness(0, 0, 0, 50);
                          }
                      }), null);
                  }
                )
                .Error(
                    (response) =>
                    {
                        // Writes up to three log entries: the exception if there is one, then the
                        // error message and the raw content, each wrapped in a new Exception.
                        if (response.ErrorException != null)
                        {
                            LogHelper.ExceptionLog(LOG_NAME, "Error getting Horse Race Lamp Ann List", response.ErrorException);
                        }
                        LogHelper.ExceptionLog(LOG_NAME, "Error getting Horse Race Lamp Ann List", new Exception(response.ErrorMessage));
                        LogHelper.ExceptionLog(LOG_NAME, "Error getting Horse Race Lamp Ann List", new Exception(response.Content));
                        // On a failed request the strip stays hidden and the main panel moves up.
                        this.spHorse.Visibility = Visibility.Collapsed;
                        this.spMain.Margin = new Thickness(0, 0, 0, 50);
                    }
                )
                .Execute();
        }
        /// <summary>
        /// Moves to the next ad and restarts the same storyboard, so the strip loops without end.
        /// With three ads the index runs 0, 1, 2, 0, because the last index wraps to 0.
        /// </summary>
        private void Storyboard_imgs_Completed(object sender, EventArgs e)
        {
            n_index = n_index == _horseRaceLampAdList.Count - 1 ? 0 : n_index + 1;
            this.labcanva1.Text = _horseRaceLampAdList[n_index].AdTitle;
            this.canva1.ToolTip = _horseRaceLampAdList[n_index].AdTitle;
            this.labcanva1.Tag = _horseRaceLampAdList[n_index];
            _storyboard_imgs.Begin();
        }
        #region Horse race lamp
        /// <summary>
        /// 离开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void canva1_MouseLeave(object sender, MouseEventArgs e)
        {
            // Undoes the hover look set by canva1_MouseMove: the color is set back to the same
            // fixed value and the underline is removed.
            this.labcanva1.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#1574D6");
            this.labcanva1.TextDecorations = null;
            // With no ads there is nothing to move on to and no storyboard was set up.
            if (_horseRaceLampAdList.Count == 0)
            {
                return;
            }
            // Waits 3 seconds on a worker thread. Then, on the UI thread, it moves to the next ad
            // by the same wrap rule as Storyboard_imgs_Completed and restarts the storyboard that
            // MouseMove stopped.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(3000);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    n_index = n_index == _horseRaceLampAdList.Count - 1 ? 0 : n_index + 1;
                    this.labcanva1.Text = _horseRaceLampAdList[n_index].AdTitle;
                    this.canva1.ToolTip = _horseRaceLampAdList[n_index].AdTitle;
                    this.labcanva1.Tag = _horseRaceLampAdList[n_index];
                    _storyboard_imgs.Begin();
                }), null);
            });

        }

        /// <summary>
        /// 移动到跑马灯
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void canva1_MouseMove(object sender, MouseEventArgs e)
        {
            // Runs on every pointer move over the strip: the title is underlined and the scroll is
            // halted so the title can be clicked.
            this.labcanva1.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#1574D6");
            this.labcanva1.TextDecorations = TextDecorations.Underline;
            _storyboard_imgs.Stop();
        }

        /// <summary>
        /// 单击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void canva1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The Tag is null until InitHorseRaceLampAnn shows an ad, and the list check covers a
            // list that has been cleared again.
            if (this.labcanva1.Tag == null)
            {
                return;
            }

            if (_horseRaceLampAdList == null || _horseRaceLampAdList.Count <= 0)
            {
                return;
            }

            // The Tag holds the Ad that was put there by the init code or by the cycling code.
            Ad ad = this.labcanva1.Tag as Ad;
            AdReadLog reqObj = new AdReadLog()
            {
                AdId = ad.Id,
                CustomerServiceCode = UserSession.Current.ServiceCode,
                UserId = _userId
            };

            // Records the read on the server. The success handler does nothing and failures are
            // only logged; the link below is opened without waiting for this request.
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(_announcementService.ReadAd(_accessToken, reqObj))
                .UseResponseHander(
                  (response) =>
                  {
                      this.Dispatcher.BeginInvoke(new Action(() =>
                      {

                      }), null);
                  }
                )
                .Error(
                    (response) =>
                    {
                        if (response.ErrorException != null)
                        {
                            LogHelper.ExceptionLog(LOG_NAME, "Error read ad", response.ErrorException);
                        }
                        LogHelper.ExceptionLog(LOG_NAME, "Error read ad", new Exception(response.ErrorMessage));
                        LogHelper.ExceptionLog(LOG_NAME, "Error read ad", new Exception(response.Content));
                    }
                )
                .Execute();

            // A URL that contains "/scpcontroller" after its first character opens in the
            // knowledge window and not in a browser.
            if (ad.AdUrl.IndexOf("/scpcontroller") > 0)
            {
                knowledgeSearchCore.ShowKnowledgeWindowByUrl(ad.AdUrl);
                return;
            }
            // Any other link goes through UrlAddAdSuffix with the ad id and is trimmed. Only an
            // absolute http or https URL gets past the check; anything else is dropped without a
            // message.
            string adUrl = UrlHelper.UrlAddAdSuffix(ad.AdUrl, ad.Id.ToString()).Trim();
            Uri adUri;
            if (!Uri.TryCreate(adUrl, UriKind.Absolute, out adUri)
                || (adUri.Scheme != Uri.UriSchemeHttp && adUri.Scheme != Uri.UriSchemeHttps))
            {
                return;
            }
            // Process.Start with a URL string hands it to the shell's default handler.
            Process.Start(adUrl);
        }
        #endregion



        /// <summary>
        /// Acts only outside the CN area, where the window title and the visibility of the category
        /// controls follow _isCallMe. In the CN area the method changes nothing.
        /// </summary>
        private void IniIssueCategory()
        {
            if (!UserSession.Current.IsCNArea)
            {
                Title = _isCallMe ? TryFindResource("CallMe") as string : TryFindResource("IssueTitle") as string;
                imgCategory.Visibility = _isCallMe ? Visibility.Visible : Visibility.Collapsed;
                tbCategory.Visibility = _isCallMe ? Visibility.Visible : Visibility.Collapsed;
                cmbIssueCategory.Visibility = _isCallMe ? Visibility.Visible : Visibility.Collapsed;
                tbCallMeTip.Visibility = _isCallMe ? Visibility.Visible : Visibility.Collapsed;
                if (_isCallMe)
                {
                    // The list is rebuilt on each call. It gets a placeholder item with no Tag
                    // first, then one item per IssueCategory whose Tag is the enum name and whose
                    // text is the resource found under that name. Because of the placeholder, the
                    // count check always passes and index 0 selects the placeholder.
                    cmbIssueCategory.Items.Clear();
                    ComboBoxItem cbi = new ComboBoxItem { Style = FindResource("StyleComboBoxItem") as Style };
                    cbi.Content = TryFindResource("SelectIssueCategory");
                    cmbIssueCategory.Items.Add(cbi);
                    foreach (object cate in Enum.GetValues(typeof(IssueCategory)))
                    {
                        cbi = new ComboBoxItem { Style = FindResource("StyleComboBoxItem") as Style };
                        String descStr = (cate as IssueCategory?)?.ToString();
                        cbi.Content = TryFindResource(descStr);
                        cbi.Tag = (cate as IssueCategory?)?.ToString();
                        cmbIssueCategory.Items.Add(cbi);
                    }
                    if (cmbIssueCategory.Items.Count > 0)
                    {
                        cmbIssueCategory.SelectedIndex = 0;
                    }
                }
            }

        }




        private void CWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The window is published through App.MainWindow before any loader runs.
            App.MainWindow = this;
            this._isXP = this.CheckIsXP();
            #region load base
            // LoadBaseInfo runs before every later call that reads _baseInfo, such as
            // LoadProducts, LoadT and the ERP code requests.
            this.LoadBaseInfo();
            this.bdOutOfDate.Visibility = Visibility.Collapsed;
            LoadProducts(this._baseInfo.ServiceCode);
            this.LoadHistoryContactInfo();
            this.LoadUserContactInfo();
            this.LoadIssueInfo();
            this.LoadCCHistory();
            this.CheckContactButtonEnable();
            this.CheckContactCount();
            this.Regist();
            // Sets a default counter of 250 in the CN area and 2500 elsewhere. LoadT runs later
            // and overwrites it, with 2400 for its products or by _serviceRegion for the rest.
            if (UserSession.Current.IsCNArea)
            {
                RemainingLength.Text = 250.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                RemainingLength.Text = 2500.ToString(CultureInfo.InvariantCulture);
            }
            IniIssueCategory();
            LoadT();
            LoadSpecialProduct();
            LoadProductSetting();
            LoadShowIsEmergency();
            LoadTIssueHistory();
            this.InitHorseRaceLampAnn();
            #endregion



        }

        /// <summary>
        /// Picks one of two layouts by checkTProduct. Products it accepts get the extra rows sp1 to
        /// sp3, the environment, system code and program code choices and a 2400 counter; other
        /// products have those rows hidden.
        /// </summary>
        private void LoadT()
        {
            if (checkTProduct(this._baseInfo.ProductCode))
            {
                sp1.Visibility = Visibility.Visible;
                sp2.Visibility = Visibility.Visible;
                sp3.Visibility = Visibility.Visible;
                if (!string.IsNullOrWhiteSpace(UserSession.Current.Language)
                    && !"zh-CN".Equals(UserSession.Current.Language)
                    && !"zh-TW".Equals(UserSession.Current.Language)
                    )
                {
                    // Only non-Chinese languages change the label widths; zh-CN, zh-TW and a blank
                    // language keep the layout from XAML. Thai gets a margin of 470 - 360 = 110
                    // and Vietnamese 100 - 50 = 50, while Thai and English also stack the product
                    // row vertically.
                    if ("th-TH".Equals(UserSession.Current.Language))
                    {
                        spProduct.Orientation = Orientation.Vertical;
                        tbProduct.Width = tbCategory.Width = tbIssueAttributes.Width = 140; tbProductCode.Width = tbErpSystemCode.Width = 140; tbEnvironment.Width = tbSite.Width = 140;
                        spEnterpriseNo.Margin = new Thickness(470 - 360, 0, 0, 0);
                    }
                    else if ("en-US".Equals(UserSession.Current.Language))
                    {
                        spProduct.Orientation = Orientation.Vertical;
                        tbProduct.Width = tbCategory.Width = tbIssueAttributes.Width = 110; tbProductCode.Width = tbErpSystemCode.Width = 110; tbEnvironment.Width = tbSite.Width = 110;
                    }
                    else if ("vi-VN".Equals(UserSession.Current.Language))
                    {
                        tbProduct.Width = tbCategory.Width = tbIssueAttributes.Width = 155; tbProductCode.Width = tbErpSystemCode.Width = 155; tbEnvironment.Width = tbSite.Width = 155;
                        spEnterpriseNo.Margin = new Thickness(100 - 50, 0, 0, 0);
                    }
                }
                RemainingLength.Text = 2400.ToString(CultureInfo.InvariantCulture);
                //其他选项
                cmbEnvironment.Items.Clear();
                // Each IssueEnvironment member becomes an item that shows its DescriptionAttribute
                // text and is tagged with its name. The [0] index means every member must carry
                // that attribute, otherwise this line throws.
                foreach (object cate in Enum.GetValues(typeof(IssueEnvironment)))
                {
                    string name = (cate as IssueEnvironment?)?.ToString();
                    DescriptionAttribute descriptionAttribute = (DescriptionAttribute)((IssueEnvironment)cate).GetType().GetField(name).GetCustomAttributes(typeof(DescriptionAttribute), false)[0];
                    ComboBoxItem cbi = new ComboBoxItem { Style = FindResource("StyleComboBoxItem") as Style };
                    cbi.Content = descriptionAttribute.Description;
                    cbi.Tag = (cate as IssueEnvironment?)?.ToString();
                    cmbEnvironment.Items.Add(cbi);
                }
                if (cmbEnvironment.Items.Count > 0)
                {
                    cmbEnvironment.SelectedIndex = 0;
                }
                txtSite.Text = string.Empty;
                // GetErpSystemCode adds the ALL item before it sends its request, so the count
                // check below sees at least that item whatever the request does.
                GetErpSystemCode();
                systemCodeComboBox.SelectionChanged += systemCodeComboBox_SelectionChanged;
                if (systemCodeComboBox.Items.Count > 0)
                {
                    systemCodeComboBox.SelectedIndex = 0;
                }
                // Outside the CN area, program codes come from a combo filled by a remote request.
                // In the CN area they come from a free text box, and typing in it drives the
                // system code choice.
                if (!UserSession.Current.IsCNArea)
                {
                    programCodeComboBox.Visibility = Visibility.Visible;
                    txtProgramCode.Visibility = Visibility.Collapsed;
                    // GetErpProgramCode adds ALL first for these products, so index 0 exists. The
                    // selection is set before the handler is attached, so this first selection
                    // does not run programCodeComboBox_SelectionChanged.
                    GetErpProgramCode();
                    if (programCodeComboBox.Items.Count > 0)
                    {
                        programCodeComboBox.SelectedIndex = 0;
                    }
                    programCodeComboBox.SelectionChanged += programCodeComboBox_SelectionChanged;
                }
                else
                {
                    programCodeComboBox.Visibility = Visibility.Collapsed;
                    txtProgramCode.Visibility = Visibility.Visible;
                    txtProgramCode.Text = string.Empty;
                    txtProgramCode.TextChanged += TxtProgramCode_TextChanged;
                    //部分产品不需要输入企业编号
                    if (_baseInfo.ProductCode == "06" || _baseInfo.ProductCode == "164")
                    {
                        spEnterpriseNo.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        spEnterpriseNo.Visibility = Visibility.Visible;
                        txtEnterpriseNo.Text = string.Empty;
                    }
                }
                chkEmergency.IsChecked = false;//加急
            }
            else
            {
                // For other products the extra rows are hidden and Thai goes back to a horizontal
                // product row. The counter here follows _serviceRegion being "CN", not IsCNArea.
                sp1.Visibility = Visibility.Collapsed;
                sp2.Visibility = Visibility.Collapsed;
                sp3.Visibility = Visibility.Collapsed;
                if (!string.IsNullOrWhiteSpace(UserSession.Current.Language)
                    && !"zh-CN".Equals(UserSession.Current.Language)
                    && !"zh-TW".Equals(UserSession.Current.Language)
                    )
                {
                    if ("th-TH".Equals(UserSession.Current.Language))
                    {
                        spProduct.Orientation = Orientation.Horizontal;
                        tbProduct.Width = tbCategory.Width = tbIssueAttributes.Width = 70;
                    }
                    else if ("en-US".Equals(UserSession.Current.Language))
                    {
                        tbProduct.Width = tbCategory.Width = tbIssueAttributes.Width = 115;
                    }
                    else if ("vi-VN".Equals(UserSession.Current.Language))
                    {
                        tbProduct.Width = tbCategory.Width = tbIssueAttributes.Width = 155;
                    }
                }
                // Only the exact region string "CN" gives 250; any other value, null included,
                // gives 2500.
                if (_serviceRegion == "CN")
                {
                    RemainingLength.Text = 250.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    RemainingLength.Text = 2500.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// A blank text or one shorter than 3 characters leaves the system code as it is. For
        /// example, "ABCD12" first looks for a Tag equal to "ABCD", then for "ABC", and if neither
        /// exists it falls back to index 0. Exactly "ABC" is looked up as "ABC" both times.
        /// </summary>
        private void TxtProgramCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            string programCode = txtProgramCode.Text;
            if (!string.IsNullOrWhiteSpace(programCode))
            {
                if (programCode.Length >= 3)
                {
                    string sub4Str = programCode.Length >= 4 ? programCode.Substring(0, 4) : programCode.Substring(0, 3);
                    // Tags are compared without regard to case. FirstOrDefault gives null when
                    // nothing matches, and IndexOf(null) then gives -1, which sends the code to
                    // the next fallback.
                    ComboBoxItem selected4Item = systemCodeComboBox.Items.OfType<ComboBoxItem>().FirstOrDefault(
                           x => x.Tag != null
                               && x.Tag.ToString().ToUpper().Equals(sub4Str.ToUpper(), StringComparison.InvariantCultureIgnoreCase));
                    int selected4ItemIndex = systemCodeComboBox.Items.IndexOf(selected4Item);
                    programCode = programCode.Substring(0, 3);
                    ComboBoxItem selected3Item = systemCodeComboBox.Items.OfType<ComboBoxItem>().FirstOrDefault(
                           x => x.Tag != null
                               && x.Tag.ToString().ToUpper().Equals(programCode.ToUpper(), StringComparison.InvariantCultureIgnoreCase));
                    int selected3ItemIndex = systemCodeComboBox.Items.IndexOf(selected3Item);
                    if (selected4ItemIndex != -1)
                    {
                        systemCodeComboBox.SelectedIndex = selected4ItemIndex;
                    }
                    else if (selected3ItemIndex != -1)
                    {
                        systemCodeComboBox.SelectedIndex = selected3ItemIndex;
                    }
                    else
                    {
                        systemCodeComboBox.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same four-then-three prefix rule as TxtProgramCode_TextChanged, but to the
        /// selected item's Tag. A code that is null, empty or shorter than 3 characters resets to
        /// index 0, which is the ALL item when checkTProduct accepted the product.
        /// </summary>
        private void programCodeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedValue != null)
            {
                // The empty-string item added by GetErpProgramCode on a null result is no
                // ComboBoxItem, so it yields a null code and falls back to index 0.
                string programCode = (cb.SelectedItem as ComboBoxItem)?.Tag?.ToString();
                if (!string.IsNullOrEmpty(programCode) && programCode.Length >= 3)
                {
                    string sub4Str = programCode.Length >= 4 ? programCode.Substring(0, 4) : programCode.Substring(0, 3);
                    ComboBoxItem selected4Item = systemCodeComboBox.Items.OfType<ComboBoxItem>().FirstOrDefault(
                           x => x.Tag != null
                               && x.Tag.ToString().ToUpper().Equals(sub4Str.ToUpper(), StringComparison.InvariantCultureIgnoreCase));
                    int selected4ItemIndex = systemCodeComboBox.Items.IndexOf(selected4Item);
                    programCode = programCode.Substring(0, 3);
                    ComboBoxItem selected3Item = systemCodeComboBox.Items.OfType<ComboBoxItem>().FirstOrDefault(
                           x => x.Tag != null
                               && x.Tag.ToString().ToUpper().Equals(programCode.ToUpper(), StringComparison.InvariantCultureIgnoreCase));
                    int selected3ItemIndex = systemCodeComboBox.Items.IndexOf(selected3Item);
                    if (selected4ItemIndex != -1)
                    {
                        systemCodeComboBox.SelectedIndex = selected4ItemIndex;
                    }
                    else if (selected3ItemIndex != -1)
                    {
                        systemCodeComboBox.SelectedIndex = selected3ItemIndex;
                    }
                    else
                    {
                        systemCodeComboBox.SelectedIndex = 0;
                    }
                }
                else
                {
                    systemCodeComboBox.SelectedIndex = 0;
                }
            }
        }

        private void systemCodeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_serviceRegion != "CN")
            {
                if (programCodeComboBox.Visibility != Visibility.Visible) return;
            }
        }

        /// <summary>
        /// 获取ERP程序代码
        /// </summary>
        private void GetErpProgramCode()
        {
            // For products that checkTProduct accepts, the list starts with ALL and the request is
            // sent with an empty system code. For other products a selected system code with a
            // non-blank Tag is required; without one the method returns before any request.
            programCodeComboBox.Items.Clear();
            string Product = this._baseInfo.ProductCode;
            string ErpSystemCode = string.Empty;
            if (checkTProduct(this._baseInfo.ProductCode))
            {
                ComboBoxItem cbi = new ComboBoxItem { Style = FindResource("StyleComboBoxItem") as Style };
                cbi.Tag = "ALL";
                cbi.Content = cbi.Tag + ":全部";
                programCodeComboBox.Items.Add(cbi);
            }
            else
            {
                if (systemCodeComboBox.SelectedValue != null)
                {
                    ErpSystemCode = (systemCodeComboBox.SelectedItem as ComboBoxItem).Tag.ToString();
                    if (string.IsNullOrWhiteSpace(ErpSystemCode))
                    {
                        programCodeComboBox.ItemsSource = null;
                        return;
                    }
                }
                else
                {
                    programCodeComboBox.ItemsSource = null;
                    return;
                }
            }




            // Server rows are appended after any ALL item, each tagged with its ProgramCode and
            // shown as "code:name". A null result adds a single empty-string item.
            // Dispatcher.Invoke blocks the callback thread until the items are added.
            IIssueService iIssueService = new IssueService();
            new AsyncRequestExecuter<IssueResponse<List<ErpProgramData>>>()
                .ConfigureRequest(iIssueService.GetErpProgram(Product, ErpSystemCode, _accessToken))
                .UseResponseHander(
                    (res) =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (res != null && (resultErpProgramData = res.Result) != null)
                            {
                                foreach (ErpProgramData tp in resultErpProgramData)
                                {
                                    ComboBoxItem cbi = new ComboBoxItem { Style = FindResource("StyleComboBoxItem") as Style };
                                    cbi.Tag = tp.ProgramCode;
                                    cbi.Content = cbi.Tag + ":" + tp.ProgramName;
                                    programCodeComboBox.Items.Add(cbi);
                                }
                            }
                            else
                            {
                                programCodeComboBox.Items.Add("");
                            }
                        }));
                    }
                )
                .Error(response =>
                {
                    // On failure the error is logged under "Chat" and a message box is shown. The
                    // message is the text ResponseErrorHelper parses from the response when it
                    // can, and otherwise the ConnectError resource.
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "get ErpProgramCodeData error", response.ErrorException);
                    }
                    LogHelper.ExceptionLog("Chat", "get ErpProgramCodeData error", response.Content);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        programCodeComboBox.ItemsSource = null;
                        string ss;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out ss))
                        {
                            ss = TryFindResource("ConnectError") as string;
                        }
                        ScpMessageBox.Show(ss, MessageBoxImage.Error);
                    }));
                })
                .Execute();
        }

        /// <summary>
        /// 获取ERP系统代码
        /// </summary>
        private void GetErpSystemCode()
        {
            // Follows the same pattern as GetErpProgramCode but has no precondition. The request
            // carries the product code, the token and the region, and a Spinner owned by this
            // window is passed to the executer.
            systemCodeComboBox.Items.Clear();
            if (checkTProduct(this._baseInfo.ProductCode))
            {
                ComboBoxItem cbi = new ComboBoxItem { Style = FindResource("StyleComboBoxItem") as Style };
                cbi.Tag = "ALL";
                cbi.Content = cbi.Tag + ":全部";
                systemCodeComboBox.Items.Add(cbi);
            }
            IIssueService iIssueService = new IssueService();
            IssueCasedetail casedetail = new IssueCasedetail();
            Spinner spinner = new Spinner();
            spinner.Owner = this;
            new AsyncRequestExecuter<IssueResponse<List<ErpSystemCodeData>>>()
                .UseSpinner(spinner)
                .ConfigureRequest(iIssueService.GetErpSystemCode(this._baseInfo.ProductCode, _accessToken, _serviceRegion))
                .UseResponseHander(
                    (res) =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            // Each row is tagged with its ErpSystemCode, shown as "code:name" and
                            // placed after any ALL item. The prefix matching in the program code
                            // handlers compares against these Tags.
                            if (res != null && (resultErpSystemCodeData = res.Result) != null)
                            {
                                foreach (ErpSystemCodeData tp in resultErpSystemCodeData)
                                {
                                    ComboBoxItem cbi = new ComboBoxItem { Style = FindResource("StyleComboBoxItem") as Style };
                                    cbi.Tag = tp.ErpSystemCode;
                                    cbi.Content = cbi.Tag + ":" + tp.ErpSystemName;
                                    systemCodeComboBox.Items.Add(cbi);
                                }
                            }
                            else
                            {
                                systemCodeComboBox.Items.Add("");
                            }
                        }));
                    }
                )
                .Error(response =>
                {
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "get issueErpSystemCodeData error", response.ErrorException);
                    }
                    LogHelper.ExceptionLog("Chat", "get issueErpSystemCodeData error", response.Content);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        systemCodeComboBox.ItemsSource = null;
                        string ss;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out ss))
                        {
                            ss = TryFindResource("ConnectError") as string;
                        }
                        ScpMessageBox.Show(ss, MessageBoxImage.Error);
                    }));
                })
                .Execute();
        }        
    }
}
