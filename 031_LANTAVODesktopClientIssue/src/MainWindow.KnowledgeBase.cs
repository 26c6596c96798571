/*
 * Drives the knowledge-base side panel of the issue window. It picks the description form from the
 * product code and service region, keeps the search parameters in the shared kbSearch object,
 * sends paged search requests and shows the returned articles as clickable list items. The
 * text-change handlers only reset kbSearch.page and start _timer. allowSearchKb copies the field
 * text into kbSearch and then calls GetIssueSearchKb, whose asynchronous handlers write the timing
 * and result logs and resize the window. Input, paste and key handlers keep the combined Big5
 * length of the search fields within MAXDESCRIPTIONBYTESLENGTHFORTWS.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.AutoCompleteTextBox.Editors;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Integration;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.WPF.Utility;
using Dispatcher = System.Windows.Threading.Dispatcher;
using Image = System.Windows.Controls.Image;
using TextBox = System.Windows.Controls.TextBox;

namespace LANTAVO.Desktop.Client.Issue
{
	public partial class MainWindow : WindowBase
	{
		#region eventHandler

		/// <summary>
		/// Opens an example image with the shell's default handler, choosing one of two fixed
		/// addresses by the session's IsCNArea flag.
		/// </summary>
		private void tbExample_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (UserSession.Current.IsCNArea)
			{
				System.Diagnostics.Process.Start("http://css-cn.example/static/media/ent.401d7182.jpg");
			}
			else
			{
				System.Diagnostics.Process.Start("http://tscloud.example/static/media/ent.401d7182.jpg");
			}
		}
        /// <summary>
        /// 是否特殊产品及是否搜索知识库
        /// </summary>
        private void LoadSpecialProduct()
        {
            // Each call replaces the search logs and KbLog, so click history from an earlier
            // product choice is discarded.
            string productCode = _baseInfo.ProductCode;
            _searchInvalidLog = new SearchInvalidLog();
            _searchValidLog = new SearchValidLog();
            KbLog = new StringBuilder();
            spSpecicial.Visibility = Visibility.Collapsed;
            // Special products get the structured form (program, message and happen fields with a
            // remaining-length counter) instead of the free-text description panel.
            if (checkSpecialProduct(productCode))
            {
                textIssueDesc.Document.Blocks.Clear();
                SetSearchResult(false, 0);
                RemainingLength1.Text = MAXDESCRIPTIONBYTESLENGTHFORTWS.ToString(CultureInfo.InvariantCulture);
                RemainingPanel1.Visibility = Visibility.Visible;
                RemainingPanel.Visibility = Visibility.Collapsed;
                issueDescPanel.Visibility = Visibility.Collapsed;
                isSearchKb = true;
                spSpecicial.Visibility = Visibility.Visible;
                txtProgram.Provider = new ProgramSelectionProvider(productCode);
                txtMsg.Provider = new MsgSelectionProvider(productCode, _language, _sid.ToString());
                txtProgram.Editor.Padding = new Thickness(16, 0, 0, 0);
                // Removing the handlers before adding them keeps repeated calls from attaching
                // them twice; a duplicate would run SearchTextBox_TextChanged twice per edit.
                txtProgram.Editor.TextChanged -= new TextChangedEventHandler(txtProgram_TextChanged);
                txtMsg.Editor.TextChanged -= new TextChangedEventHandler(txtMsg_TextChanged);
                txtProgram.Editor.TextChanged += new TextChangedEventHandler(txtProgram_TextChanged);
                txtMsg.Editor.TextChanged += new TextChangedEventHandler(txtMsg_TextChanged);
                // initkbSearchParamter must run first because it creates kbSearch, and
                // GetIssueSearchKb does nothing while kbSearch is null.
                initkbSearchParamter();
                GetIssueSearchKb();

            }
            else
            {
                // On XP the panel is hidden and isSearchKb is false, so later GetIssueSearchKb
                // calls send nothing.
                if (!_isXP)//xp版本不搜索知识库
                {
                    isSearchKb = true;
                    initkbSearchParamter();
                    GetIssueSearchKb();
                }
                else
                {
                    searchKbPanel.Visibility = System.Windows.Visibility.Collapsed;
                    isSearchKb = false;
                    this.Width = 815;
                }
                RemainingPanel1.Visibility = Visibility.Collapsed;
                RemainingPanel.Visibility = Visibility.Visible;
                issueDescPanel.Visibility = Visibility.Visible;
                spSpecicial.Visibility = Visibility.Collapsed;
            }

        }
        /// <summary>
        /// 签核流程的产品，仅显示没有“立即联系客服人员”的产品可见
        /// </summary>
        private void LoadShowIsEmergency()
        {
            // Only product code "168" matches; for it the enterprise number panel is hidden and
            // the emergency box is forced unchecked.
            string productCode = _baseInfo.ProductCode;
            if (checkOtherProductShowEmergency(productCode))
            {
                spEnterpriseNo.Visibility = Visibility.Collapsed;
                chkEmergency.IsChecked = false;
                sp3.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns true only when _isCallMe is false and the region and code match. TW accepts five
        /// codes including "HR"; TH, VN and MY accept four codes without "HR". Example: region "VN"
        /// with code "HR" returns false, and region "TW" with code "HR" returns true.
        /// </summary>
        private bool checkSpecialProduct(string productCode)
        {
			if (_serviceRegion == "TW" && !_isCallMe)
            {
                if (productCode == "02" || productCode == "10" || productCode == "61" || productCode == "POS" || productCode == "HR" )
                {
                    return true;
                }
            }
            if (_serviceRegion == "TH" || _serviceRegion == "VN" || _serviceRegion == "MY")
            {
                if (!_isCallMe)
                {
                    if (productCode == "02" || productCode == "10" || productCode == "61" || productCode == "POS")
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Plain membership test on four fixed product codes; any other value, including null,
        /// returns false.
        /// </summary>
        private bool checkTProduct(string productCode)
        {
            if (productCode == "06" || productCode == "100" || productCode == "164" || productCode == "194")
            {
                return true;
            }
            return false;
        }

        private bool checkOtherProductShowEmergency(string productCode)
        {
            if (productCode == "168")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// One-based current page. The paging buttons change it, and SetSearchResults copies
        /// kbSearch.page back into it.
        /// </summary>
        int _page = 1;//翻页索引
        /// <summary>
        /// Holds the page count that SetSearchResults computes. It is a decimal so the paging
        /// handlers can compare it with _page directly.
        /// </summary>
        decimal _sumPage = 0;//总条数
        /// <summary>
        /// 实例化知识库搜索参数
        /// </summary>
        private void initkbSearchParamter()
        {
            // Replaces kbSearch with fresh parameters: page 1, size 10 and empty strings rather
            // than null. GetIssueSearchKb and the click handlers read happenedEvent.Length and
            // rely on it not being null.
            kbSearch = new KbSearch();
            kbSearch.happenedEvent = "";
            kbSearch.msg = "";
            kbSearch.programName = "";
            kbSearch.page = 1;
            kbSearch.size = 10;
            kbSearch.serviceCode = _serviceCode;
            kbSearch.lang = _language;
            kbSearch.sid = _sid;
            kbSearch.productCode = _baseInfo.ProductCode;
            kbSearch.userId = _userId;
            kbSearch.way = "SCP";
            // Resets every visible search field and the result list so the UI matches the freshly
            // reset parameters.
            txtPageIndex.Text = "1";
            txtPageSum.Text = "1";
            txtHappen.Text = "";
            this.txtMsg.Editor.Text = "";
            txtLevel.Text = "";
            txtWhere.Text = "";
            txtProgram.Editor.Text = "";
            txtErpDocNo.Text = "";
            textIssueDesc.Document.Blocks.Clear();
            listKnowledgeBase.Items.Clear();
            cbTimes.Text = TryFindResource("IssueTimesType1") as string;
            cbWhen.Text = TryFindResource("IssueWhenType1") as string;
            cbWhere.Text = TryFindResource("IssueWhereType1") as string;
            // HR products use their own watermark and hint resources; all other products share a
            // second set.
            txtProgram.Watermark = _baseInfo.ProductCode == "HR" ? TryFindResource("IssueContentTip7") as string : TryFindResource("IssueContentTip6") as string;
            txtMsg.Watermark = _baseInfo.ProductCode == "HR" ? TryFindResource("IssueContentTip8") as string : TryFindResource("IssueContentTip1") as string; //预设序号、程序名带出来的错误讯息为空时的提示
            tbxHappenrmark.Text = _baseInfo.ProductCode == "HR" ? TryFindResource("IssueContentTip9") as string : TryFindResource("IssueContentTip2") as string;
        }

        /// <summary>
        /// Sets isSearchKb to false besides shrinking the window, so no request is sent until
        /// something sets it back to true.
        /// </summary>
        private void btnCloseKb_Click(object sender, RoutedEventArgs e)
        {
            this.Width = 815;
            searchKbPanel.Visibility = System.Windows.Visibility.Collapsed;
            isSearchKb = false;
        }

        /// <summary>
        /// This and the other three paging handlers do nothing at the boundary page. Otherwise they
        /// update _page and kbSearch.page together and request that page.
        /// </summary>
        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            if (_page > 1)
            {
                _page = 1;
                kbSearch.page = _page;
                GetIssueSearchKb();
            }
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            if (_page > 1)
            {
                _page--;
                kbSearch.page = _page;
                GetIssueSearchKb();
            }

        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (_page < _sumPage)
            {
                _page++;
                kbSearch.page = _page;
                GetIssueSearchKb();
            }
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            if (_page < _sumPage)
            {
                // Jumps to the last page. Example: 23 results give _sumPage = 4, so the request
                // asks for page 4.
                _page = Convert.ToInt32(_sumPage);
                kbSearch.page = _page;
                GetIssueSearchKb();
            }
        }

        //事件
        private void txtHappen_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Senders that are not a TextBox are ignored; the trimmed text goes to the shared
            // handler tagged "happen".
            var textBox = sender as TextBox;
            if (textBox == null) return;
            string searchText = textBox.Text.Trim();
            SearchTextBox_TextChanged(searchText, "happen");
        }

        private void txtProgram_TextChanged(object sender, EventArgs e)
        {
            SearchTextBox_TextChanged(this.txtProgram.Editor.Text.Trim(), "program");
        }

        private void txtMsg_TextChanged(object sender, EventArgs e)
        {
            SearchTextBox_TextChanged(this.txtMsg.Editor.Text.Trim(), "msg");
        }


        /// <summary>
        /// 异步搜索
        /// </summary>
        /// <param name="text"></param>
        /// <param name="name"></param>
        private void SearchTextBox_TextChanged(string text, string name)
        {
            // kbSearch can still be null when a field changes before initkbSearchParamter has run,
            // so an empty instance is created.
            if (kbSearch == null)
            {
                kbSearch = new KbSearch();
            }
            // The remaining-length counter is refreshed on every edit, before any page handling.
            countDescMaxLength();
            // The new text is compared with the value kbSearch last searched, which this method
            // does not change. If they differ, the page goes back to 1 so a changed query starts
            // on its first page. Example: stored msg "abc" and typed "abcd" set page 1.
            if (text != null && text.Trim() != "")
            {
                switch (name)
                {
                    case "happen":
                        if (text.Trim() != kbSearch.happenedEvent) kbSearch.page = 1;
                        break;
                    case "msg":
                        if (text.Trim() != kbSearch.msg) kbSearch.page = 1;
                        break;
                    case "program":
                        // Choosing the "None" or "Empty" program entry, or any HR product, hides
                        // the ERP document number field and clears it; any other program shows it.
                        if (text.Equals(TryFindResource("None") as string) || text.Equals(TryFindResource("Empty") as string) || _baseInfo.ProductCode == "HR")
                        {
                            spErpDocNo.Visibility = System.Windows.Visibility.Collapsed;
                            txtErpDocNo.Text = "";
                        }
                        else
                        {
                            spErpDocNo.Visibility = System.Windows.Visibility.Visible;
                        }
                        if (text.Trim() != kbSearch.programName) kbSearch.page = 1;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Clearing a field resets the page only if that parameter was used in the last
                // search. A cleared program field always hides and empties the ERP number.
                switch (name)
                {
                    case "happen":
                        if (kbSearch.happenedEvent != "") kbSearch.page = 1;
                        break;
                    case "msg":
                        if (kbSearch.msg != "") kbSearch.page = 1;
                        break;
                    case "program":
                        if (kbSearch.programName != "") kbSearch.page = 1;
                        spErpDocNo.Visibility = System.Windows.Visibility.Collapsed;
                        txtErpDocNo.Text = "";
                        break;
                    default:
                        break;
                }
            }

            // No request is sent from here; the method only sets a two-second interval on the
            // shared _timer and starts it.
            _timer.Interval = TimeSpan.FromSeconds(2);
            _timer.Start();
        }

        /// <summary>
        /// Set by countDescMaxLength once the combined field length reaches the limit. While true,
        /// the happen box rejects typed input and non-navigation keys.
        /// </summary>
        bool isMaxLength = false;
        /// <summary>
        /// Rejects typed text when the happen text plus the new characters, added to the Big5
        /// lengths of the message, program and where fields, would exceed the limit. The program
        /// text is measured untrimmed, unlike the others.
        /// </summary>
        private void txtHappen_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb == null) return;

            var text = tb.Text;
            string addResult = e.Text;
            string sumResult = text + addResult;
            int msgLength = TextLengthHelper.GetBig5Length(txtMsg.Editor.Text.Trim());
            int progranLength = TextLengthHelper.GetBig5Length(txtProgram.Editor.Text);
            int whereLength = TextLengthHelper.GetBig5Length(txtWhere.Text.Trim());
            var totalLength = msgLength + progranLength + whereLength;
            if (isMaxLength || TextLengthHelper.GetBig5Length(sumResult) + totalLength > MAXDESCRIPTIONBYTESLENGTHFORTWS)
            {

                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Caps a paste at the remaining Big5 budget. Example: with 10 units left and a 14-unit
        /// paste, the paste is cancelled and a version cut to 10 units is pasted instead.
        /// </summary>
        private void txtHappen_PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb == null) return;
            try
            {
                if (e.DataObject.GetDataPresent(DataFormats.UnicodeText))
                {
                    string pasteText = (string)e.DataObject.GetData(DataFormats.UnicodeText);

                    var oldTextLength = TextLengthHelper.GetBig5Length(tb.Text);

                    int availableLength = 0;//可粘贴的字符个数
                    int txtMsgLength = TextLengthHelper.GetBig5Length(txtMsg.Editor.Text.Trim());
                    int txtProgramLength = TextLengthHelper.GetBig5Length(txtProgram.Editor.Text);
                    int txtWhereLength = TextLengthHelper.GetBig5Length(txtWhere.Text.Trim());
                    var totalLength = txtMsgLength + txtProgramLength + txtWhereLength; //计算搜索参数字数
                    availableLength = MAXDESCRIPTIONBYTESLENGTHFORTWS - oldTextLength - totalLength;

                    // With no room left, the paste is refused outright.
                    if (availableLength == 0)
                    {
                        e.CancelCommand();
                        return;
                    }
                    var pasteLength = TextLengthHelper.GetBig5Length(pasteText);
                    // A paste that fits is left to the default paste command.
                    if (availableLength - pasteLength >= 0) return;
                    e.CancelCommand();

                    var resultText = TextLengthHelper.CutOffByBig5(pasteText, availableLength);
                    // The handler is detached before the truncated text is pasted again, so this
                    // second paste is not intercepted. Afterwards the clipboard gets the full text
                    // back and the handler is reattached.
                    DataObject.RemovePastingHandler(tb, txtHappen_PastingHandler);

                    Clipboard.SetData(DataFormats.UnicodeText, resultText);
                    ApplicationCommands.Paste.Execute(resultText, tb);

                    Clipboard.SetData(DataFormats.UnicodeText, pasteText);
                    DataObject.AddPastingHandler(tb, txtHappen_PastingHandler);
                }
                else
                {
                    // Any clipboard content without Unicode text is refused.
                    e.CancelCommand();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so a failed paste does not end the input event.
                LogHelper.ExceptionLog(LOG_NAME, "PastingHandler", ex);
            }
        }

        /// <summary>
        /// Companion to the text-input check. It measures the current happen text, not the
        /// prospective text, and blocks the key once the combined length is over the limit or
        /// isMaxLength is set.
        /// </summary>
        private void txtHappen_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb == null) return;
            var key = e.Key;
            var selectText = tb.Text;
            //放行功能键
            if (key == Key.Delete || key == Key.Back
                || key == Key.Up || key == Key.Down || key == Key.Left || key == Key.Right
                || key == Key.PageUp || key == Key.PageDown || key == Key.Home || key == Key.End
                || key == Key.LeftAlt || key == Key.LeftCtrl || key == Key.LeftShift
                || key == Key.RightAlt || key == Key.RightCtrl || key == Key.RightShift
                || key == Key.LWin || key == Key.RWin || key == Key.Pause || key == Key.Insert
                || key == Key.CapsLock || key == Key.NumLock || key == Key.Scroll
                || key == Key.PrintScreen || key == Key.Tab || key == Key.Escape)
            {
                return;
            }
            //控制热键
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                return;
            }
            int msgLength = TextLengthHelper.GetBig5Length(txtMsg.Editor.Text.Trim());
            int progranLength = TextLengthHelper.GetBig5Length(txtProgram.Editor.Text);
            int whereLength = TextLengthHelper.GetBig5Length(txtWhere.Text.Trim());
            var totalLength = msgLength + progranLength + whereLength;

            if (isMaxLength || TextLengthHelper.GetBig5Length(selectText) + totalLength > MAXDESCRIPTIONBYTESLENGTHFORTWS)
            {
                e.Handled = true;
                return;
            }

        }
        #endregion eventHandler

        /// <summary>
        /// Returns early until RemainingLength1 is assigned, since TextChanged can fire before all
        /// named controls exist. The counter shows the limit minus the Big5 lengths of all four
        /// fields, clamped at 0. Reaching 0 sets isMaxLength.
        /// </summary>
        private void countDescMaxLength()
        {
            if (RemainingLength1 == null) return;
            int msgLength = TextLengthHelper.GetBig5Length(txtMsg.Editor.Text.Trim());
            int happenLength = TextLengthHelper.GetBig5Length(txtHappen.Text.Trim());
            int progranLength = TextLengthHelper.GetBig5Length(txtProgram.Editor.Text);
            int whereLength = TextLengthHelper.GetBig5Length(txtWhere.Text.Trim());
            var totalLength = msgLength + happenLength + progranLength + whereLength;
            // With all fields empty, the full limit is shown and the flag is cleared without any
            // subtraction.
            if (totalLength == 0)
            {
                RemainingLength1.Text = MAXDESCRIPTIONBYTESLENGTHFORTWS.ToString(CultureInfo.InvariantCulture);
                isMaxLength = false;
                return;
            }
            totalLength = MAXDESCRIPTIONBYTESLENGTHFORTWS - totalLength;
            if (totalLength <= 0)
            {
                totalLength = 0;
                isMaxLength = true;
            }
            else
            {
                isMaxLength = false;
            }
            RemainingLength1.Text = totalLength.ToString(CultureInfo.InvariantCulture);
        }

		/// <summary>
		/// Sends a request only when the service exists, kbSearch exists and isSearchKb is true.
		/// Otherwise the call returns with no request and no log.
		/// </summary>
		private void GetIssueSearchKb()
		{
			if (_knowledgeBaseService != null)
			{
				if (kbSearch != null && isSearchKb)
				{
					// The watch measures the time from this point until one of the two response
					// handlers stops it, and that time is logged as SearchDuration.
					stopWatch = Stopwatch.StartNew();
					stopWatch.Start();
					kbSearch.dataSource = _serviceRegion;

					_searchContentLog = new SearchContentLog();
					// Special products also log the program and message. They ask for 10 items
					// when both happen and message are empty (the hot list) and 7 otherwise, which
					// matches the page size of 7 used in SetSearchResults.
					if (checkSpecialProduct(_baseInfo.ProductCode))
					{
						_searchContentLog.Program = kbSearch.programName;
						_searchContentLog.ErrorMessage = kbSearch.msg;
						//字段长度200
						_searchContentLog.SearchText = kbSearch.happenedEvent.Length > 200 ? kbSearch.happenedEvent.Substring(0, 200) : kbSearch.happenedEvent;
						_searchContentLog.ProductCode = _baseInfo.ProductCode;//产品编码
						if (string.IsNullOrWhiteSpace(kbSearch.happenedEvent) && string.IsNullOrWhiteSpace(kbSearch.msg))
						{
							kbSearch.size = 10;
						}
						else
						{
							kbSearch.size = 7;
						}

					}
					else
					{
						//字段长度200
						_searchContentLog.SearchText = kbSearch.happenedEvent.Length > 200 ? kbSearch.happenedEvent.Substring(0, 200) : kbSearch.happenedEvent;
						_searchContentLog.ProductCode = _baseInfo.ProductCode;//产品编码
						// Other products decide the page size from happenedEvent alone, because
						// their description text is stored there.
						if (string.IsNullOrWhiteSpace(kbSearch.happenedEvent))
						{
							kbSearch.size = 10;
						}
						else
						{
							kbSearch.size = 7;
						}
					}
					// The request runs asynchronously. Success goes to IssueKbsGetResponseHandler
					// and failure to IssueKbsGetResponseErrorHandler, so this method returns
					// before any result arrives.
					AsyncRequestExecuter<KbsGetResponse> request = new AsyncRequestExecuter<KbsGetResponse>();
					request
						.ConfigureRequest(_knowledgeBaseService.GetIssueSearchKnowlege(kbSearch))
						.UseResponseHander(IssueKbsGetResponseHandler)
						.Error(IssueKbsGetResponseErrorHandler)
						.Execute();
				}
			}
		}

		/// <summary>
		/// A Code of "0" means success. Any other code is logged as a failed search with zero
		/// results and leaves the list untouched.
		/// </summary>
		private void IssueKbsGetResponseHandler(KbsGetResponse response)
		{
			stopWatch.Stop();
			long _end_time = stopWatch.ElapsedMilliseconds;//获得当前时间
			SearchResultLog searchResult = new SearchResultLog();
			searchResult.SearchDuration = _end_time;
			try
			{
				if (response.Code != "0")
				{
					searchResult.Successed = false;
					searchResult.ResultCount = 0;
					searchResult.HaveSearchResult = false;
					LogHelper.ExceptionLog(LOG_NAME, "get knowledge base result fail, response is empty.", new Exception(response.ErrMsg));
				}
				else
				{
					searchResult.Successed = true;
					searchResult.ResultCount = response.totalCount;
					if (response.totalCount > 0)
					{
						searchResult.HaveSearchResult = true;
					}
					else
					{
						searchResult.HaveSearchResult = false;
					}
					//直接加载list
					Dispatcher.Invoke(new Action(() =>
					{
						// Paging is shown only for a real query; the hot list, with empty happen
						// and message, has no paging.
						if (string.IsNullOrWhiteSpace(kbSearch.happenedEvent) && string.IsNullOrWhiteSpace(kbSearch.msg))
						{
							SetSearchResults(false, response.totalCount);
						}
						else
						{
							SetSearchResults(true, response.totalCount);
						}
						_kbInfo = response.kbs;
						// No articles hides the whole panel, narrows the window to 815 and clears
						// the list.
						if (_kbInfo == null || _kbInfo.Count == 0)
						{
							spTop.Visibility = System.Windows.Visibility.Collapsed;
							spBottom.Visibility = System.Windows.Visibility.Collapsed;
							searchKbPanel.Visibility = System.Windows.Visibility.Collapsed;
							this.Width = 815;
							listKnowledgeBase.Items.Clear();
							LogHelper.OperationLog(LOG_NAME, "get  knowledge base list is empty.");
							return;
						}
						spTop.Visibility = System.Windows.Visibility.Visible;
						spBottom.Visibility = System.Windows.Visibility.Visible;
						searchKbPanel.Visibility = System.Windows.Visibility.Visible;
						isSearchKb = true;
						// Results widen the window to 1100 to make room for the panel.
						this.Width = 1100;

						LoadSearchResults(_kbInfo);

					}));

				}

			}
			catch (Exception ex)
			{
				LogHelper.ExceptionLog(LOG_NAME, "get knowledge base result fail", ex);
			}
			finally
			{
				// Runs even after a failed code or an exception. It keeps the result log for the
				// click handlers, which read ResultCount from it, and writes the content and
				// result logs synchronously.
				_searchResultLog = searchResult;
				RecordLogWriteHelper.AddOperationLogV2(JsonHelper.SerializeObject(_searchContentLog), OperateType.SearchCountAndAnalysis.ToString(), JsonHelper.SerializeObject(searchResult), LOG_NAME, kbSearch.userId, isAsync: false);

			}

		}

		/// <summary>
		/// Transport failures still record a failed search with the elapsed time, so every request
		/// that reaches a handler leaves one operation log.
		/// </summary>
		private void IssueKbsGetResponseErrorHandler(IRestResponse<KbsGetResponse> response)
		{
			stopWatch.Stop();
			long _end_time = stopWatch.ElapsedMilliseconds;//获得当前时间


			_searchResultLog = new SearchResultLog();
			_searchResultLog.Successed = false;
			_searchResultLog.SearchDuration = _end_time;
			_searchResultLog.ResultCount = 0;
			_searchResultLog.HaveSearchResult = false;
			RecordLogWriteHelper.AddOperationLogV2(JsonHelper.SerializeObject(_searchContentLog), OperateType.SearchCountAndAnalysis.ToString(), JsonHelper.SerializeObject(_searchResultLog), LOG_NAME, kbSearch.userId, isAsync: false);

			LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);

		}

		/// <summary>
		/// 翻页设置
		/// </summary>
		/// <param name="isShow"></param>
		/// <param name="totalCount"></param>

		private void SetSearchResults(bool isShow, int totalCount)
		{
			// The four buttons start hidden and are then shown only where a move is possible.
			// Pages hold 7 items. Example: 23 results give ceiling(23 / 7) = 4 pages; page 1 shows
			// Next and Last, and page 4 shows First and Previous.
			btnFirst.Visibility = System.Windows.Visibility.Collapsed;
			btnPrevious.Visibility = System.Windows.Visibility.Collapsed;
			btnNext.Visibility = System.Windows.Visibility.Collapsed;
			btnLast.Visibility = System.Windows.Visibility.Collapsed;
			if (isShow)
			{
				spPage.Visibility = System.Windows.Visibility.Visible;
				_page = kbSearch.page;
				this.txtPageIndex.Text = kbSearch.page.ToString();
				if (totalCount > 7)
				{
					_sumPage = Math.Ceiling(Convert.ToDecimal(totalCount) / 7);
					this.txtPageSum.Text = _sumPage.ToString();
					if (_page > 1)
					{
						btnFirst.Visibility = System.Windows.Visibility.Visible;
						btnPrevious.Visibility = System.Windows.Visibility.Visible;
					}
					if (_page < _sumPage)
					{
						btnNext.Visibility = System.Windows.Visibility.Visible;
						btnLast.Visibility = System.Windows.Visibility.Visible;
					}
				}
				else
				{
					_page = kbSearch.page;
					_sumPage = 1;
					this.txtPageSum.Text = "1";

				}
			}
			else
			{
				// Leaves _sumPage unchanged while paging is hidden.
				spPage.Visibility = System.Windows.Visibility.Collapsed;
			}
		}

		private void LoadSearchResults(List<KbInfo> knowledgeBaseList)
		{
			try
			{
				// Builds the highlight keywords from the filtered program name: the full string
				// followed by each non-space character joined with "||". Example: if the filter
				// leaves "AB C", the result is "AB C||A||B||C".
				var searchKeyWords = TextUtils.SpecialCharFilter(kbSearch.programName);
				string searchStr = searchKeyWords;
				if (!string.IsNullOrWhiteSpace(searchStr))
				{
					char[] arrKeyWords = searchKeyWords.Replace(" ", "").ToCharArray();
					for (int i = 0; i < arrKeyWords.Length; i++)
					{
						if (string.IsNullOrWhiteSpace(searchStr))
						{
							searchStr = arrKeyWords[i].ToString();
						}
						else
						{
							searchStr += "||" + arrKeyWords[i].ToString();
						}
					}
				}
				var ishot = false;
				// Empty happen and message mean the list shows hot articles, with the matching
				// title and "check more" caption.
				if (string.IsNullOrWhiteSpace(kbSearch.happenedEvent) && string.IsNullOrWhiteSpace(kbSearch.msg))
				{
					ishot = true;
					txbHotTitle.Visibility = System.Windows.Visibility.Visible;
					txbSearchTitle.Visibility = System.Windows.Visibility.Collapsed;
					txtCheckMore.Text = TryFindResource("CheckMore") as string;
				}
				else
				{
					txbHotTitle.Visibility = System.Windows.Visibility.Collapsed;
					txbSearchTitle.Visibility = System.Windows.Visibility.Visible;
					txtCheckMore.Text = TryFindResource("CheckMore1") as string;
				}

				listKnowledgeBase.Items.Clear();

				int conWidth = 260;//知识库单个元素宽度
				// BeginInit and EndInit batch the additions into one layout update. Each item is
				// 260 wide and subscribes its click to Ctrl_TextMouseLeftButtonDownEvent.
				listKnowledgeBase.BeginInit();
				foreach (var kb in knowledgeBaseList)
				{
					ListBoxItem listBoxItem = new ListBoxItem();
					listBoxItem.FocusVisualStyle = null;

					IssueKbSearchItemControl ctrl = new IssueKbSearchItemControl();
					ctrl.KeyWords = searchStr;
					ctrl.Title = kb.title;
					ctrl.Context = kb.contentNoHtml;
					ctrl.KnowledgeBaseId = kb.id;
					ctrl.ApplicableVersion = kb.applicableVersion;
					ctrl.KnowledgeBaseCategory = kb.category;
					ctrl.MD5Str = kb.md5Str;
					ctrl.FileName = kb.fileNameV2;
					ctrl.Width = conWidth;
					ctrl.IsHot = ishot;//是否热门知识库
					ctrl.TextMouseLeftButtonDownEvent += new EventHandler(Ctrl_TextMouseLeftButtonDownEvent);
					listBoxItem.Content = ctrl;
					listKnowledgeBase.Items.Add(listBoxItem);
				}
				listKnowledgeBase.EndInit();

			}
			catch (Exception ex)
			{
				LogHelper.ExceptionLog(LOG_NAME, ex.Message, ex);
			}

		}

		/// <summary>
		/// Copies the field text into kbSearch and then requests page kbSearch.page. The
		/// TextChanged handlers compare new text against these stored values, so the copy must
		/// happen only when a search is sent.
		/// </summary>
		private void allowSearchKb()
		{
			if (checkSpecialProduct(_baseInfo.ProductCode))
			{
				string happen = txtHappen.Text.Trim();
				string msg = txtMsg.Editor.Text.Trim();
				string program = txtProgram.Editor.Text.Trim();
				kbSearch.happenedEvent = happen;
				kbSearch.programName = program;
				kbSearch.msg = msg;
			}
			else
			{
				// Other products search on the free-text description alone.
				kbSearch.happenedEvent = textIssueDesc.Text.Trim();
			}
			GetIssueSearchKb();
		}

		/// <summary>
		/// Records which articles the user opens for the current search. When the program, the
		/// 200-character search text or the message differ from the last recorded search, KbLog and
		/// clickBest are reset. Otherwise IDs accumulate, for example "12,34," after opening 12 and
		/// then 34. _searchResultLog must already be set by a response handler.
		/// </summary>
		private void Ctrl_TextMouseLeftButtonDownEvent(object sender, EventArgs e)
		{
			var ctrl = sender as IssueKbSearchItemControl;
			string happenSql = kbSearch.happenedEvent.Length > 200 ? kbSearch.happenedEvent.Substring(0, 200) : kbSearch.happenedEvent;
			if (_searchInvalidLog.Program != kbSearch.programName || _searchInvalidLog.SearchText != happenSql || _searchInvalidLog.ErrorMessage != kbSearch.msg)
			{
				//先清空，后面在填充，避免多次点击同样的那个产生看得结果
				KbLog = new StringBuilder();
				clickBest = "N";
			}
			_searchInvalidLog.Program = kbSearch.programName;
			_searchInvalidLog.ErrorMessage = kbSearch.msg;
			_searchInvalidLog.SearchText = happenSql;
			_searchInvalidLog.searchResultCount = _searchResultLog.ResultCount;
			KbLog.Append(ctrl.KnowledgeBaseId.ToString());
			KbLog.Append(",");
			ShowResultCore("", true, ctrl.KnowledgeBaseId.ToString());
		}
		/// <summary>
		/// Same bookkeeping as the handler above, but the sender is a ChatfileAnswerWindow and the
		/// ID comes from its _kbInfo.
		/// </summary>
		private void Ctrl_TextMouseLeftButtonDownEvent1(object sender, EventArgs e)
		{
			var kb = sender as ChatfileAnswerWindow;
			string happenSql = kbSearch.happenedEvent.Length > 200 ? kbSearch.happenedEvent.Substring(0, 200) : kbSearch.happenedEvent;
			if (_searchInvalidLog.Program != kbSearch.programName || _searchInvalidLog.SearchText != happenSql || _searchInvalidLog.ErrorMessage != kbSearch.msg)
			{
				//先清空，后面在填充，避免多次点击同样的那个产生看得结果
				KbLog = new StringBuilder();
				clickBest = "N";
			}
			_searchInvalidLog.Program = kbSearch.programName;
			_searchInvalidLog.ErrorMessage = kbSearch.msg;
			_searchInvalidLog.SearchText = happenSql;
			_searchInvalidLog.searchResultCount = _searchResultLog.ResultCount;
			KbLog.Append(kb._kbInfo.id.ToString());
			KbLog.Append(",");
			ShowResultCore("", true, kb._kbInfo.id.ToString());
		}



		/// <summary>
		/// If the hot title is showing, the knowledge-base index opens. Otherwise a result page
		/// opens with the current text: program and message joined by a space for special products,
		/// or the description for the rest.
		/// </summary>
		private void txtCheckMore_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			_searchText = "";
			//是热门知识库
			if (txbHotTitle.Visibility == Visibility.Visible)
			{
				ShowKbIndexPage();
			}
			else
			{
				if (checkSpecialProduct(_baseInfo.ProductCode))
				{
					string program = txtProgram.Editor.Text.Trim();
					string msg = txtMsg.Editor.Text.Trim();
					_searchText = program + " " + msg;//搜索框内字文字
				}
				else
				{
					_searchText = textIssueDesc.Text.Trim();
				}
				ShowResultCore(_searchText, false, "");
			}
		}

        /// <summary>
        /// Blocks the calling thread for at most the configured API wait. If the task has not
        /// completed by then, it returns an empty string. A completed call throws when the response
        /// is missing, not OK, has no data or has a Code other than "0"; otherwise it returns the
        /// address, or an empty string when the address is blank.
        /// </summary>
        private string getKbShareUrl(long kbId)
        {
            string url = "";
            var response = _knowledgeBaseShareService.ShareKnowledgeBaseUrl(_serviceRegion, _userId, kbId);

            response.Wait(SystemConfigManager.Instance.SystemConfig.ApiWaitMillisecond);
            if (response.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
            {
                var restResponse = response.Result;
                if (restResponse == null) throw new Exception("Not get response!");
                if (restResponse.StatusCode != HttpStatusCode.OK) throw restResponse.ErrorException;
                var data = restResponse.Data;
                if (data == null) throw new Exception("Response data is empty!");
                if (!data.Code.Equals("0")) throw new Exception(data.ErrMsg);
                if (!string.IsNullOrWhiteSpace(data.Address))
                {
                    url = data.Address;
                }
            }

            return url;
        }

        /// <summary>
        /// Uses the sender itself as the site text; with a sender that is not a string, the cast
        /// yields null.
        /// </summary>
        private void SiteSelectItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string site = (sender as string);
            this.txtSite.Text = site;
        }

    }
}
