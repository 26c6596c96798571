/*
 * Shows a single issue's details, its progress history and a step-by-step progress bar, and offers
 * the follow-up actions on that issue. The constructor loads the issue with a blocking
 * GetIssueProgress call. It then sets button visibility by area and status, renders the history
 * with LoadIssueProgress and LoadT, and marks leave messages as read. Later actions open child
 * dialogs or send asynchronous requests through AsyncRequestExecuter, and their handlers return to
 * the UI thread through the Dispatcher. _evaluateHide is true outside the CN area; it decides
 * which buttons appear and how many progress steps are drawn. Two child windows are kept in fields
 * while open, so outside callers can reach them through the public reload methods.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Client.IssueView;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.IM;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Evaluation;
using LANTAVO.Desktop.RestfulService.Evaluation.Model;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
namespace LANTAVO.Desktop.Client.IssueView
{
	public partial class IssueDetailWindow : WindowBase, IComponentConnector
	{
		private const string LOG_NAME = "IssueDetailWindow";
		/// <summary>
		/// Used as the target of the evaluate action by btnEvaluateIssue_MouseLeftButtonDown.
		/// </summary>
		public Issue _evaluateIssue;
		private IIssueService _issueService;
		private IEvaluationService _evaluationService;
		private Issue _issue = new Issue();
		private string _userId = "";
		private string _accessToken = "";
		private string _issueId;
		private string _language;
		private string _serviceRegion = "";
		/// <summary>
		/// True outside the CN area. It shows the contact, request-close and print buttons, and
		/// removes the evaluation step from the progress bar.
		/// </summary>
		private bool _evaluateHide;
		private ProcessRecordForCustomerBaseResponse _baseResponse = new ProcessRecordForCustomerBaseResponse();
		/// <summary>
		/// Issue statuses for which the request-close button is hidden.
		/// </summary>
		private List<string> closeStatusList = new List<string>
		{
			"A",
			"7",
			"P",
			"10",
			"Y"
		};
		private IssueAuthInstallListWindow issueAuthInstallListWindow;
		private IssueUpdateFileListWindow issueUpdateFileListWindow;
		private IDictionary<string, BrowserInfo> _dicMarketBrowser;
		/// <summary>
		/// Built on first use. Maps a browser name to the minimum version and display name that
		/// UrlOpenBrowserHelper checks when opening the evaluation page.
		/// </summary>
		private IDictionary<string, BrowserInfo> DicMarketBrowser
		{
			get
			{
				if (_dicMarketBrowser == null)
				{
					_dicMarketBrowser = new Dictionary<string, BrowserInfo>();
					_dicMarketBrowser.Add("Google Chrome", new BrowserInfo(new Version("49.0"), "Chrome"));
					_dicMarketBrowser.Add("Microsoft Edge", new BrowserInfo(new Version("42.0"), "Edge"));
					_dicMarketBrowser.Add("FIREFOX", new BrowserInfo(new Version("52.9"), "FireFox"));
					_dicMarketBrowser.Add("OperaStable", new BrowserInfo(new Version("36.0"), "Opera"));
				}
				return _dicMarketBrowser;
			}
		}
		/// <summary>
		/// Maps each progress type key to a Chinese label for the same step.
		/// </summary>
		private Dictionary<string, string> Dic_ProgressType = new Dictionary<string, string>
		{
			{
				"Submit",
				"提交问题"
			},
			{
				"Confirm",
				"MIS审核"
			},
			{
				"SendBack",
				"MIS退回"
			},
			{
				"Process",
				"客服接单"
			},
			{
				"Close",
				"客服处理完毕"
			},
			{
				"Evaluate",
				"评价案件"
			}
		};
		private static readonly object writeLock = new object();
		public IssueDetailWindow()
		{
			this.InitializeComponent();
			this._issueService = new IssueService();
			this._evaluationService = new EvaluationService();
		}
		/// <summary>
		/// Fields must be assigned before GetIssueProgress, because it and
		/// GetProcessRecordForCustomer read _userId, _accessToken, _issueId and _language.
		/// </summary>
		public IssueDetailWindow(string issueId, string userId, string accessToken, string issueStatus) : this()
		{
			this._serviceRegion = UserSession.Current.ServiceRegion;
			this._userId = userId;
			this._issueId = issueId;
			this._language = UserSession.Current.Language;
			this._accessToken = accessToken;
			// This call blocks the UI thread until the server answers. On failure it returns an
			// empty Issue, which the loaders below then render.
			this._issue = this.GetIssueProgress(issueId);
			this._evaluateHide = !UserSession.Current.IsCNArea;
			// Contacting service is offered outside the CN area unless the status passed in is
			// "T".
			this.btnContactService.Visibility = ((this._evaluateHide && issueStatus != "T") ? Visibility.Visible : Visibility.Collapsed);
			// Request-close additionally requires that the status is not one of closeStatusList.
			this.btnRequestClose.Visibility = ((this._evaluateHide && issueStatus != "T" && !this.closeStatusList.Contains(issueStatus)) ? Visibility.Visible : Visibility.Collapsed);
			this.btnPrintLog.Visibility = (this._evaluateHide ? Visibility.Visible : Visibility.Collapsed);
			// Non-Chinese languages get wider buttons to fit longer captions.
			if (!string.IsNullOrWhiteSpace(UserSession.Current.Language) && !"zh-CN".Equals(UserSession.Current.Language) && !"zh-TW".Equals(UserSession.Current.Language))
			{
				this.btnContactService.Width = 100.0;
				this.btnPrintLog.Width = 100.0;
				this.btnEvaluateIssue.Width = 100.0;
				this.btnRequestClose.Width = 120.0;
				this.gridcol1.Width = new GridLength(125.0, GridUnitType.Pixel);
				this.gridcol1.Width = new GridLength(125.0, GridUnitType.Pixel);
			}
			else
			{
				this.btnContactService.Width = 77.0;
				this.btnPrintLog.Width = 89.0;
				this.btnEvaluateIssue.Width = 60.0;
				this.btnRequestClose.Width = 120.0;
				this.gridcol1.Width = new GridLength(105.0, GridUnitType.Pixel);
				this.gridcol1.Width = new GridLength(100.0, GridUnitType.Pixel);
			}
			// LoadIssueProgress must run before LoadT and ClientRead because it also adds the
			// progress bar and starts the attachment download.
			this.LoadIssueProgress();
			this.LoadT();
			if (this._issue != null)
			{
				base.Title = (base.TryFindResource("IssueDetailTitle") as string) + "-" + this._issue.crmId;
				this.tbIssueDetail.Text = (base.TryFindResource("IssueDetail") as string) + "-" + this._issue.crmId;
			}
			this.ClientRead();
		}
		/// <summary>
		/// Shows program code, system code, environment and site only for the listed product codes.
		/// </summary>
		private void LoadT()
		{
			if (this._issue.productCode == "100" || this._issue.productCode == "06" || this._issue.productCode == "164" || this._issue.productCode == "194")
			{
				this.tbProgramCode.Visibility = Visibility.Visible;
				this.tbSystemCode.Visibility = Visibility.Visible;
				this.tbEnvironment.Visibility = Visibility.Visible;
				this.txtProgramCode.Visibility = Visibility.Visible;
				this.txtSystemCode.Visibility = Visibility.Visible;
				this.txtEnvironment.Visibility = Visibility.Visible;
				this.txtProgramCode.Text = this._issue.issueCasedetail.programCode;
				this.txtSystemCode.Text = this._issue.issueCasedetail.erpSystemCode;
				this.txtEnvironment.Text = this._issue.environment;
				this.tbSite.Visibility = Visibility.Visible;
				this.txtSite.Visibility = Visibility.Visible;
				this.txtSite.Text = this._issue.site;
			}
		}
		/// <summary>
		/// Renders the issue description, the history and the additional explanations, then builds
		/// the progress bar from the status and the progress entries.
		/// </summary>
		private void LoadIssueProgress()
		{
			this.txtProductVersion.Text = this._issue.productVersion;
			this.txtIssuerEmail.Text = this._issue.userContact.email;
			// HTML is stripped from the description before it is added as plain text.
			this.txtIssueDesc.AppendText(HtmlConverterHelper.NoHTML(this._issue.issueDescription));
			this.GetIssueAttachments();
			this.txtIssueProcessDesc.Document.Blocks.Clear();
			// For the listed product codes, customer process records are tried first; the
			// issueProgresses list is used when they are unavailable.
			if (this._issue.productCode == "100" || this._issue.productCode == "06" || this._issue.productCode == "164" || this._issue.productCode == "194")
			{
				// The double negation means the records are fetched only when _serviceRegion is
				// "CN"; any other region uses null and falls back to issueProgresses.
				this._baseResponse = ((!(this._serviceRegion != "CN")) ? this.GetProcessRecordForCustomer() : null);
				if (this._baseResponse != null && this._baseResponse.response != null)
				{
					foreach (ProcessRecordForCustomer record in this._baseResponse.response)
					{
						Paragraph paragraph = new Paragraph();
						Run inline = new Run("● ");
						paragraph.Inlines.Add(inline);
						// Record types B, R, E, C and M get a green header; every other type gets
						// blue.
						if (record.type.Equals("B") || record.type.Equals("R") || record.type.Equals("E") || record.type.Equals("C") || record.type.Equals("M"))
						{
							Run run = new Run(record.processorName + " " + record.time);
							run.Foreground = Brushes.Green;
							paragraph.Inlines.Add(run);
						}
						else
						{
							Run run = new Run(record.processorName + " " + record.time);
							run.Foreground = Brushes.Blue;
							paragraph.Inlines.Add(run);
						}
						this.txtIssueProcessDesc.Document.Blocks.Add(paragraph);
						Paragraph messageParagraph = new Paragraph();
						if (!string.IsNullOrEmpty(record.message))
						{
							// Replaces the literal text "/r/n", written with forward slashes, with
							// a real newline after HTML is stripped. The record object itself is
							// changed.
							record.message = HtmlConverterHelper.NoHTML(record.message).Replace("/r/n", Environment.NewLine);
						}
						else
						{
							record.message = string.Empty;
						}
						Run messageRun = new Run(record.message);
						messageParagraph.Inlines.Add(messageRun);
						messageParagraph.Margin = new Thickness(15.0, 5.0, 0.0, 15.0);
						this.txtIssueProcessDesc.Document.Blocks.Add(messageParagraph);
					}
				}
				else
				{
					// Internal processing types are skipped through
					// checkIssueProgressIsOpenToSubmit, so the customer sees only customer-facing
					// steps.
					foreach (IssueProgress progress in this._issue.issueProgresses)
					{
						if (this.checkIssueProgressIsOpenToSubmit(progress.processType))
						{
							Paragraph paragraph = new Paragraph();
							Run inline = new Run("● ");
							paragraph.Inlines.Add(inline);
							// A reply header is used only when replyType is set and the type is a
							// Process variant or Close. "Q" is labelled as the user's question in
							// blue, and any other reply type as a service answer in green.
							if (!string.IsNullOrWhiteSpace(progress.replyType) && (progress.processType.Contains("Process") || progress.processType.Equals("Close")))
							{
								Run run = new Run(((progress.replyType.Trim().Equals("Q")) ? (base.TryFindResource("MyQuestion") as string) : (base.TryFindResource("ServiceAnwser") as string)) + " " + progress.processTime);
								run.Foreground = (progress.replyType.Trim().Equals("Q") ? Brushes.Blue : Brushes.Green);
								paragraph.Inlines.Add(run);
							}
							else
							{
								Run run = new Run(progress.processTime);
								run.Foreground = Brushes.Blue;
								paragraph.Inlines.Add(run);
							}
							this.txtIssueProcessDesc.Document.Blocks.Add(paragraph);
							Paragraph descriptionParagraph = new Paragraph();
							if (!string.IsNullOrEmpty(progress.description))
							{
								progress.description = HtmlConverterHelper.NoHTML(progress.description).Replace("/r/n", Environment.NewLine);
							}
							else
							{
								progress.description = string.Empty;
							}
							Run descriptionRun = new Run(progress.description);
							descriptionParagraph.Inlines.Add(descriptionRun);
							descriptionParagraph.Margin = new Thickness(15.0, 5.0, 0.0, 15.0);
							this.txtIssueProcessDesc.Document.Blocks.Add(descriptionParagraph);
						}
					}
				}
			}
			else
			{
				// Same rendering as the fallback above, used for every product not in the list.
				foreach (IssueProgress progress in this._issue.issueProgresses)
				{
					if (this.checkIssueProgressIsOpenToSubmit(progress.processType))
					{
						Paragraph paragraph = new Paragraph();
						Run inline = new Run("● ");
						paragraph.Inlines.Add(inline);
						if (!string.IsNullOrWhiteSpace(progress.replyType) && (progress.processType.Contains("Process") || progress.processType.Equals("Close")))
						{
							Run run = new Run(((progress.replyType.Trim().Equals("Q")) ? (base.TryFindResource("MyQuestion") as string) : (base.TryFindResource("ServiceAnwser") as string)) + " " + progress.processTime);
							run.Foreground = (progress.replyType.Trim().Equals("Q") ? Brushes.Blue : Brushes.Green);
							paragraph.Inlines.Add(run);
						}
						else
						{
							Run run = new Run(progress.processTime);
							run.Foreground = Brushes.Blue;
							paragraph.Inlines.Add(run);
						}
						this.txtIssueProcessDesc.Document.Blocks.Add(paragraph);
						Paragraph descriptionParagraph = new Paragraph();
						if (!string.IsNullOrEmpty(progress.description))
						{
							progress.description = HtmlConverterHelper.NoHTML(progress.description).Replace("/r/n", Environment.NewLine);
						}
						else
						{
							progress.description = string.Empty;
						}
						Run descriptionRun = new Run(progress.description);
						descriptionParagraph.Inlines.Add(descriptionRun);
						descriptionParagraph.Margin = new Thickness(15.0, 5.0, 0.0, 15.0);
						this.txtIssueProcessDesc.Document.Blocks.Add(descriptionParagraph);
					}
				}
			}
			// Additional explanations are shown only in the CN area and only when at least one
			// exists; otherwise the section is collapsed.
			if (UserSession.Current.IsCNArea)
			{
				if (this._issue.issueAdditionalExplanation.Count != 0)
				{
					this.tbkIssueAdditionalExplanation.Visibility = Visibility.Visible;
					this.txtIssueAdditionalExplanationDesc.Document.Blocks.Clear();
					foreach (IssueAdditionalExplanation explanation in this._issue.issueAdditionalExplanation)
					{
						Paragraph paragraph = new Paragraph();
						Run inline = new Run("● ");
						paragraph.Inlines.Add(inline);
						Run timeRun = new Run(explanation.submitTime);
						timeRun.Foreground = Brushes.Blue;
						paragraph.Inlines.Add(timeRun);
						this.txtIssueAdditionalExplanationDesc.Document.Blocks.Add(paragraph);
						Paragraph descriptionParagraph = new Paragraph();
						explanation.description = explanation.description.Replace("/r/n", Environment.NewLine);
						Run descriptionRun = new Run(explanation.description);
						descriptionParagraph.Inlines.Add(descriptionRun);
						descriptionParagraph.Margin = new Thickness(15.0, 5.0, 0.0, 0.0);
						this.txtIssueAdditionalExplanationDesc.Document.Blocks.Add(descriptionParagraph);
					}
				}
				else
				{
					this.tbkIssueAdditionalExplanation.Visibility = Visibility.Collapsed;
				}
			}
			else
			{
				this.tbkIssueAdditionalExplanation.Visibility = Visibility.Collapsed;
			}
			// The progress control is sized from the window width and added after the history, so
			// it reflects the same issue data.
			ProgressDisplayControl progressDisplayControl = new ProgressDisplayControl();
			progressDisplayControl.Width = base.Width - 20.0;
			progressDisplayControl.Height = 100.0;
			// Initial count: CN area gives 5 for status "T" and 4 otherwise; other areas give 4
			// for "T" and 3 otherwise. The branches below may replace it.
			progressDisplayControl.StepCount = ((!this._evaluateHide) ? ((this._issue.issueStatus == "T") ? 5 : 4) : ((this._issue.issueStatus == "T") ? 4 : 3));
			// Status "D" uses the two-step returned layout.
			if (this._issue.issueStatus == "D")
			{
				progressDisplayControl.ProgressStepDesc = this.GetProgressDesc(true, true);
				progressDisplayControl.StepCount = 2;
			}
			else if (this._issue.issueStatus == "T" || this._issue.issueProgresses.FindIndex((IssueProgress o) => o.processType == "Confirm") >= 0)
			{
				// A "T" status or any Confirm entry selects the approval layout. Its count of 5 in
				// the CN area or 4 elsewhere matches the labels GetProgressDesc returns.
				progressDisplayControl.ProgressStepDesc = this.GetProgressDesc(true, false);
				progressDisplayControl.StepCount = (this._evaluateHide ? 4 : 5);
			}
			else
			{
				progressDisplayControl.ProgressStepDesc = this.GetProgressDesc(false, false);
			}
			// Completion times are appended in a fixed order (Submit, Confirm, SendBack, Process,
			// Close, Evaluate), using the last entry of each type that exists.
			if (this._issue.issueProgresses.FindLastIndex((IssueProgress o) => o.processType == "Submit") >= 0)
			{
				progressDisplayControl.ProgressStepCompletionTime.Add(this._issue.issueProgresses.FindLast((IssueProgress o) => o.processType == "Submit").processTime);
			}
			if (this._issue.issueProgresses.FindLastIndex((IssueProgress o) => o.processType == "Confirm") >= 0)
			{
				progressDisplayControl.ProgressStepCompletionTime.Add(this._issue.issueProgresses.FindLast((IssueProgress o) => o.processType == "Confirm").processTime);
			}
			if (this._issue.issueProgresses.FindLastIndex((IssueProgress o) => o.processType == "SendBack") >= 0)
			{
				progressDisplayControl.ProgressStepCompletionTime.Add(this._issue.issueProgresses.FindLast((IssueProgress o) => o.processType == "SendBack").processTime);
			}
			if (this._issue.issueProgresses.FindLastIndex((IssueProgress o) => o.processType == "Process") >= 0)
			{
				progressDisplayControl.ProgressStepCompletionTime.Add(this._issue.issueProgresses.FindLast((IssueProgress o) => o.processType == "Process").processTime);
			}
			if (this._issue.issueProgresses.FindLastIndex((IssueProgress o) => o.processType == "Close") >= 0)
			{
				// Close uses the first Close entry instead of the last.
				progressDisplayControl.ProgressStepCompletionTime.Add(this._issue.issueProgresses.Find((IssueProgress o) => o.processType == "Close").processTime);
				// Without a Process entry, the Close time is added again, filling the slot a
				// Process time would otherwise take.
				if (this._issue.issueProgresses.FindLastIndex((IssueProgress o) => o.processType == "Process") < 0)
				{
					progressDisplayControl.ProgressStepCompletionTime.Add(this._issue.issueProgresses.Find((IssueProgress o) => o.processType == "Close").processTime);
				}
			}
			if (this._issue.issueProgresses.FindLastIndex((IssueProgress o) => o.processType == "Evaluate") >= 0)
			{
				progressDisplayControl.ProgressStepCompletionTime.Add(this._issue.issueProgresses.FindLast((IssueProgress o) => o.processType == "Evaluate").processTime);
			}
			// Chooses the highlighted step from the status and the step count set above.
			switch (this._issue.issueStatus)
			{
			case "N":
				// Example: CN area, status "N" with a Confirm entry gives StepCount 5 and step 3;
				// outside CN without Confirm gives StepCount 3 and step 2.
				progressDisplayControl.CurrentStepNum = ((progressDisplayControl.StepCount == 5 || (this._evaluateHide && progressDisplayControl.StepCount == 4)) ? 3 : 2);
				break;
			case "Y":
				// For "Y" the last step is highlighted when the approval step is present,
				// otherwise the one before it.
				if (this._evaluateHide)
				{
					progressDisplayControl.CurrentStepNum = ((progressDisplayControl.StepCount == 4) ? 4 : 3);
				}
				else
				{
					progressDisplayControl.CurrentStepNum = ((progressDisplayControl.StepCount == 5) ? 5 : 4);
				}
				// Only in the CN area, where an evaluation step follows, is the closed step marked
				// as still in progress.
				progressDisplayControl.IsLastProgressingStep = !this._evaluateHide;
				break;
			case "P":
				progressDisplayControl.CurrentStepNum = ((progressDisplayControl.StepCount == 5) ? 5 : 4);
				break;
			case "D":
				// The count is forced back to 2 here as well, matching the two returned labels.
				progressDisplayControl.StepCount = 2;
				progressDisplayControl.CurrentStepNum = 2;
				break;
			default:
				progressDisplayControl.CurrentStepNum = 2;
				break;
			}
			this.gridProgress.Children.Add(progressDisplayControl);
			progressDisplayControl.LoadProgress();
		}
		/// <summary>
		/// Returns false for internal handling types so they are left out of the customer's
		/// history; every other type is shown.
		/// </summary>
		private bool checkIssueProgressIsOpenToSubmit(string processType)
		{
			bool result = true;
			if (processType == "ProductProcess" || processType == "AgreeProductClose" || processType == "DisAgreeProductClose" || processType == "TurnToProduct" || processType == "Reassignment" || processType == "ProductClose" || processType == "TurnToISV")
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Reports leave messages as read, but only when the viewer is the user who owns the issue.
		/// </summary>
		private void ClientRead()
		{
			if (!this._userId.Equals(this._issue.userId))
			{
				return;
			}
			new AsyncRequestExecuter<BaseResponseV2>().ConfigureRequest(this._issueService.IssueLeaveMessageRead(this._issue.issueId.ToString(), this._userId, this._accessToken)).UseResponseHander(new Action<BaseResponseV2>(this.BaseResponseHandler)).Error(new Action<IRestResponse<BaseResponseV2>>(this.BaseRequestErrorHandler)).Execute();
		}
		/// <summary>
		/// Both outcomes are only logged; the user sees nothing.
		/// </summary>
		private void BaseResponseHandler(BaseResponseV2 response)
		{
			base.Dispatcher.Invoke(new Action(delegate
			{
				if (response.status == 200)
				{
					LogHelper.OperationLog(LOG_NAME, " Client Read LeaveMessage success");
					return;
				}
				LogHelper.ExceptionLog(LOG_NAME, " Client Read LeaveMessage fail", response.statusDescription);
			}), new object[0]);
		}
		private void BaseRequestErrorHandler(IRestResponse<BaseResponseV2> response)
		{
			LogHelper.ExceptionLog(LOG_NAME, " Client Read LeaveMessage fail", response.ErrorException);
		}
		/// <summary>
		/// Loads the attachment list asynchronously. Each file becomes a numbered hyperlink,
		/// followed by a disabled " | " separator in txbAttachment.
		/// </summary>
		private void GetIssueAttachments()
		{
			IIssueService issueService = new IssueService();
			new AsyncRequestExecuter<IssueAttachmentsGetResponse>().ConfigureRequest(issueService.GetIssueAttachments(this._issue.issueId.ToString(), this._accessToken)).UseResponseHander(delegate(IssueAttachmentsGetResponse res)
			{
				base.Dispatcher.Invoke(new Action(delegate
				{
					// A null response or a non-"0" code is logged and no links are created.
					if (res == null || res.Code != "0")
					{
						LogHelper.ExceptionLog("IssueDeatilViewer", base.TryFindResource("GetIssueAttachmentERROR") as string, (res == null) ? null : res.ErrMsg);
						return;
					}
					if (res.IssueAttachmentFiles != null && res.IssueAttachmentFiles.Count != 0)
					{
						// Links are numbered from 1 in the order the server returns, for example
						// the second file shows the attachment label followed by 2.
						int attachmentNo = 1;
						foreach (var file in res.IssueAttachmentFiles.Select((IssueAttachmentFile value, int index) => new { value, index }))
						{
							TextBlock inline = new TextBlock
							{
								Text = " | ",
								IsEnabled = false
							};
							Hyperlink hyperlink = new Hyperlink();
							hyperlink.Click += new RoutedEventHandler(this.HylAttachment_Click);
							hyperlink.Inlines.Add((string)base.TryFindResource("lblAttachment2") + attachmentNo);
							// The file id is kept in Tag for HylAttachment_Click to build the
							// download address.
							hyperlink.Tag = file.value.FileId.ToString();
							this.txbAttachment.Inlines.Add(hyperlink);
							this.txbAttachment.Inlines.Add(inline);
							attachmentNo++;
						}
					}
				}), new object[0]);
			}).Error(delegate(IRestResponse<IssueAttachmentsGetResponse> response)
			{
				if (response.ErrorException != null)
				{
					LogHelper.ExceptionLog("IssueDeatilViewer", base.TryFindResource("GetIssueAttachmentERROR") as string, response.ErrorException);
				}
			}).Execute();
		}
		/// <summary>
		/// Opens the attachment's download address built from ApplicationParameter.EsCloudIssueApi
		/// and the file id, with the shell's default handler.
		/// </summary>
		private void HylAttachment_Click(object sender, RoutedEventArgs e)
		{
			Hyperlink hyperlink = sender as Hyperlink;
			if (hyperlink == null)
			{
				return;
			}
			object tag = hyperlink.Tag;
			StringBuilder stringBuilder = new StringBuilder(ApplicationParameter.EsCloudIssueApi);
			stringBuilder.Append("/api/issues/attach/");
			stringBuilder.Append(tag);
			stringBuilder.Append("/download");
			string url = stringBuilder.ToString();
			ProcessStartInfo procsi = new ProcessStartInfo(url)
			{
				UseShellExecute = true,
				Verb = "open"
			};
			try
			{
				Process.Start(procsi);
			}
			catch (Win32Exception ex)
			{
				LogHelper.ExceptionLog("Issue", "start issue attach error." + tag, ex);
				// If the shell cannot start the default handler, it retries by passing the address
				// to explorer.exe.
				Process.Start("explorer.exe", url);
			}
		}
		/// <summary>
		/// Returns the step labels from the IssueProgressStep descriptions. The returned layout
		/// gives C, D; approval gives C, T, N, Y; otherwise C, N, Y. P is added in the CN area, so
		/// the label count equals the StepCount chosen in LoadIssueProgress.
		/// </summary>
		private List<string> GetProgressDesc(bool isNeedApprove, bool isReturned)
		{
			List<string> list = new List<string>();
			if (isReturned)
			{
				list.Add(Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), "C")));
				list.Add(Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), "D")));
			}
			else if (isNeedApprove)
			{
				list.Add(Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), "C")));
				list.Add(Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), "T")));
				list.Add(Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), "N")));
				list.Add(Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), "Y")));
				if (!this._evaluateHide)
				{
					list.Add(Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), "P")));
				}
			}
			else
			{
				list.Add(Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), "C")));
				list.Add(Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), "N")));
				list.Add(Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), "Y")));
				if (!this._evaluateHide)
				{
					list.Add(Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), "P")));
				}
			}
			return list;
		}
		/// <summary>
		/// Waits synchronously on the service task. Any error is logged and an empty Issue is
		/// returned instead of null.
		/// </summary>
		private Issue GetIssueProgress(string issueId)
		{
			Issue result = new Issue();
			try
			{
				Task<IRestResponse<IssueProgressGetResponse>> issueProgress = this._issueService.GetIssueProgress(issueId, this._userId, this._accessToken);
				// Wait blocks the calling thread, which is the UI thread when called from the
				// constructor.
				issueProgress.Wait();
				if (issueProgress.Result.ErrorException != null)
				{
					LogHelper.ExceptionLog(LOG_NAME, base.TryFindResource("GetIssueProgressERROR") as string, issueProgress.Result.ErrorException);
				}
				else if (issueProgress.Result.Data != null && issueProgress.Result.Data.Issue != null)
				{
					result = issueProgress.Result.Data.Issue;
				}
			}
			catch (Exception ex)
			{
				LogHelper.ExceptionLog(LOG_NAME, base.TryFindResource("GetIssueProgressERROR") as string, ex);
			}
			return result;
		}
		/// <summary>
		/// Requests the evaluation link for _evaluateIssue and records the evaluate action in the
		/// operation log.
		/// </summary>
		private void btnEvaluateIssue_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.ShowEvaluationLink(this._evaluateIssue);
			RecordLogWriteHelper.AddIssueEvaluationOperationLog(this._evaluateIssue.crmId, "IssueDetail_Evaluate", this._userId, true);
		}
		private void btnContactService_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (this._issue == null)
			{
				return;
			}
			Window window = new IssueDetailContactWindow(this._issue);
			window.Owner = System.Windows.Window.GetWindow(this);
			window.ShowDialog();
		}
		/// <summary>
		/// Sends a close request without opening the contact dialog. The note sent is only the
		/// closing text and the current time.
		/// </summary>
		private void btnRequestClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (this._issue == null)
			{
				return;
			}
			Spinner spinner = new Spinner();
			spinner.Owner = this;
			// issue refers to the same object as _issue, so the flag and explanation set here stay
			// on the window's issue.
			Issue issue = this._issue;
			issue.requestCloseIssue = true;
			// Replaces any earlier explanation instead of prefixing it, and the request always
			// goes to the IssueAdditionalExplanation_new endpoint.
			issue.issueCasedetail.additionalExplanation = (base.TryFindResource("ClosingCaseDesc") as string) + DateTime.Now.ToString("yyyy/MM/dd HH:mm");
			new AsyncRequestExecuter<SubmitResponse>().UseSpinner(spinner).ConfigureRequest(this._issueService.IssueAdditionalExplanation_new(issue, this._accessToken)).UseResponseHander(new Action<SubmitResponse>(this.SubmitResponseHandler)).Error(new Action<IRestResponse<SubmitResponse>>(this.RequestErrorHandler)).Execute();
		}
		/// <summary>
		/// A Code of "0" means success. Choosing OK in the success dialog shuts down the whole
		/// application.
		/// </summary>
		private void SubmitResponseHandler(SubmitResponse response)
		{
			base.Dispatcher.Invoke(new Action(delegate
			{
				if (response.Code == "0")
				{
					if (ScpMessageBox.Show3(this, base.TryFindResource("IssueRequestCloseSuccess") as string, base.TryFindResource("IssueLastSubmit") as string, ScpMessageButtonType.OKCancel, MessageBoxImage.Asterisk, "1") == MessageBoxResult.OK)
					{
						Application.Current.Shutdown();
					}
				}
				else
				{
					ScpMessageBox.Show(this, base.TryFindResource("IssueRequestCloseFail") as string, MessageBoxImage.Hand);
					LogHelper.ExceptionLog(LOG_NAME, base.TryFindResource("IssueRequestCloseFail") as string, new Exception(response.ErrMsg));
				}
			}), new object[0]);
		}
		/// <summary>
		/// Logs the transport error and shows the general message from ResponseErrorHelper, or the
		/// raw error text when none applies.
		/// </summary>
		private void RequestErrorHandler(IRestResponse<SubmitResponse> response)
		{
			LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
			string generalErrorMessage;
			if (!ResponseErrorHelper.TryAnalysisGeneralError<SubmitResponse>(response, out generalErrorMessage, base.TryFindResource("Submit") as string))
			{
				generalErrorMessage = response.ErrorMessage;
			}
			base.Dispatcher.Invoke(new Action(delegate
			{
				ScpMessageBox.Show(generalErrorMessage, MessageBoxImage.Hand);
			}), new object[0]);
		}
		private void btnPrintLog_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (this._issue == null)
			{
				return;
			}
			Window window = new IssueDetailPrintWindow(this._issue);
			window.Owner = System.Windows.Window.GetWindow(this);
			window.ShowDialog();
		}
		/// <summary>
		/// Returns null when there is no data or the status is not 200. After an exception it
		/// returns the object created at the start, not null.
		/// </summary>
		private ProcessRecordForCustomerBaseResponse GetProcessRecordForCustomer()
		{
			ProcessRecordForCustomerBaseResponse result = new ProcessRecordForCustomerBaseResponse();
			try
			{
				Task<IRestResponse<ProcessRecordForCustomerBaseResponse>> processRecordForCustomer = this._issueService.GetProcessRecordForCustomer(this._userId, this._issueId, this._language, this._accessToken);
				processRecordForCustomer.Wait();
				if (processRecordForCustomer.Result == null || processRecordForCustomer.Result.Data == null)
				{
					LogHelper.ExceptionLog(LOG_NAME, base.TryFindResource("GetIssueProgressERROR") as string, processRecordForCustomer.Result.ErrorException);
					return null;
				}
				if (processRecordForCustomer.Result.Data.status != 200)
				{
					LogHelper.ExceptionLog(LOG_NAME, base.TryFindResource("GetIssueProgressERROR") as string, processRecordForCustomer.Result.ErrorException);
					return null;
				}
				result = processRecordForCustomer.Result.Data;
			}
			catch (Exception ex)
			{
				LogHelper.ExceptionLog(LOG_NAME, base.TryFindResource("GetIssueProgressERROR") as string, ex);
			}
			return result;
		}
		/// <summary>
		/// The spinner stays up while the link information is fetched for the issue's crmId and
		/// serviceCode.
		/// </summary>
		private void ShowEvaluationLink(Issue issue)
		{
			Spinner spinner = new Spinner();
			spinner.Owner = this;
			new AsyncRequestExecuter<SatisfyEvaluateLinkInfoResponse>().UseSpinner(spinner).ConfigureRequest(this._evaluationService.GetEvaluationLinkInfo(issue.crmId, issue.serviceCode, this._userId, this._accessToken)).UseResponseHander(new Action<SatisfyEvaluateLinkInfoResponse>(this.GetEvaluationLinkInfoHandler)).Error(new Action<IRestResponse<SatisfyEvaluateLinkInfoResponse>>(this.GetEvaluationLinkInfoErrorHandler)).Execute();
		}
		/// <summary>
		/// Opens the satisfaction page in a supported browser unless the issue was already
		/// evaluated. The ERROR001 to ERROR003 prefixes tell apart a null response, a non-"0" code
		/// and missing data.
		/// </summary>
		private void GetEvaluationLinkInfoHandler(SatisfyEvaluateLinkInfoResponse response)
		{
			base.Dispatcher.Invoke(new Action(delegate
			{
				SatisfyEvaluateData satisfyEvaluateData = new SatisfyEvaluateData();
				if (response != null && response.Code == "0" && response.SatisfyEvaluateData != null)
				{
					satisfyEvaluateData = response.SatisfyEvaluateData;
					if (satisfyEvaluateData.isEvaluated)
					{
						ScpMessageBox.Show(this, base.TryFindResource("IssueIsEvaluated") as string, MessageBoxImage.Hand);
					}
					else
					{
						// The language picks the page suffix, for example vi-VN gives
						// "satisfy_400new_vn". Any language not listed uses the base page.
						string pageName = "satisfy_400new";
						string url = "https://eservice.example/satisfyNew/";
						if (UserSession.Current.Language.Equals("vi-VN"))
						{
							pageName += "_vn";
						}
						else if (UserSession.Current.Language.Equals("en-US"))
						{
							pageName += "_en";
						}
						else if (UserSession.Current.Language.Equals("th-TH"))
						{
							pageName += "_th";
						}
						// k1 and k2 carry rendnum and mainkey from the response.
						url = url + pageName + ".aspx?k1=" + satisfyEvaluateData.rendnum + "&k2=" + satisfyEvaluateData.mainkey;
						IDictionary<string, BrowserInfo> dicMarketBrowser = this.DicMarketBrowser;
						string filePath;
						// Succeeds only when a browser from DicMarketBrowser meeting its minimum
						// version is found; its path is then started with the address.
						if (UrlOpenBrowserHelper.TryGetOpenBrowser(dicMarketBrowser, out filePath))
						{
							Process.Start(filePath, url);
							LogHelper.OperationLog(LOG_NAME, "EvaluationLink: " + url);
						}
						else
						{
							// Otherwise lists every supported browser as "name:version" joined by
							// "、" between the two resource texts.
							StringBuilder stringBuilder = new StringBuilder(base.TryFindResource("NotInstallSupportBorwser1") as string);
							bool hasBrowser = false;
							foreach (BrowserInfo browser in dicMarketBrowser.Values)
							{
								stringBuilder.Append(browser.DisplayName);
								stringBuilder.Append(":");
								stringBuilder.Append(browser.Version.ToString());
								stringBuilder.Append("、");
								hasBrowser = true;
							}
							// Removes the trailing "、" before the closing text is added.
							int length = stringBuilder.Length;
							if (hasBrowser && length > 0)
							{
								stringBuilder.Remove(length - 1, 1);
								stringBuilder.Append(base.TryFindResource("NotInstallSupportBorwser2") as string);
							}
							ScpMessageBox.Show(stringBuilder.ToString(), MessageBoxImage.Asterisk);
						}
					}
				}
				else if (response == null)
				{
					ScpMessageBox.Show(this, "[ERROR001]" + base.TryFindResource("GetEvaluationLinkFail"), MessageBoxImage.Hand);
					LogHelper.ExceptionLog(LOG_NAME, "get EvaluationLinkInfo fail, response is empty.", new Exception("response is empty."));
				}
				else if (response.Code != "0")
				{
					ScpMessageBox.Show(this, "[ERROR002]" + base.TryFindResource("GetEvaluationLinkFail"), MessageBoxImage.Hand);
					LogHelper.ExceptionLog(LOG_NAME, "get EvaluationLinkInfo fail, response.Code = " + response.Code, new Exception(response.ErrMsg));
				}
				else if (response.SatisfyEvaluateData == null)
				{
					ScpMessageBox.Show(this, "[ERROR003]" + base.TryFindResource("GetEvaluationLinkFail"), MessageBoxImage.Hand);
					LogHelper.ExceptionLog(LOG_NAME, "get EvaluationLinkInfo fail, SatisfyEvaluateData is null", new Exception(response.ErrMsg));
				}
			}), new object[0]);
		}
		/// <summary>
		/// Logs the transport error, but the user always sees the generic evaluation-link failure
		/// message.
		/// </summary>
		private void GetEvaluationLinkInfoErrorHandler(IRestResponse<SatisfyEvaluateLinkInfoResponse> response)
		{
			LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
			string generalErrorMessage;
			if (!ResponseErrorHelper.TryAnalysisGeneralError<SatisfyEvaluateLinkInfoResponse>(response, out generalErrorMessage, null))
			{
				generalErrorMessage = response.ErrorMessage;
			}
			base.Dispatcher.Invoke(new Action(delegate
			{
				ScpMessageBox.Show(this, base.TryFindResource("GetEvaluationLinkFail") as string, MessageBoxImage.Hand);
			}), new object[0]);
		}
		/// <summary>
		/// The dialog is kept in a field only while it is open, so ReloadAuthInstallInfo and
		/// AuthInstallShowNextWindow can reach it; it is cleared once ShowDialog returns.
		/// </summary>
		private void btnUpdateAuthInstall_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.issueAuthInstallListWindow = new IssueAuthInstallListWindow(null, this._issue, this._accessToken, this._userId);
			this.issueAuthInstallListWindow.Owner = System.Windows.Window.GetWindow(this);
			this.issueAuthInstallListWindow.ShowDialog();
			this.issueAuthInstallListWindow = null;
		}
		private void btnUpdateSystemFile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.issueUpdateFileListWindow = new IssueUpdateFileListWindow(null, this._issue, this._accessToken, this._userId);
			this.issueUpdateFileListWindow.Owner = System.Windows.Window.GetWindow(this);
			this.issueUpdateFileListWindow.ShowDialog();
			this.issueUpdateFileListWindow = null;
		}
		private void btnViewLeaveMessage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Window window = new IssueLeaveMessageListWindow(this._issue, this._accessToken);
			window.Owner = System.Windows.Window.GetWindow(this);
			window.ShowDialog();
		}
		/// <summary>
		/// Does nothing unless the authorization install dialog is open.
		/// </summary>
		public void ReloadAuthInstallInfo()
		{
			if (this.issueAuthInstallListWindow != null)
			{
				// Raising Topmost and dropping it again brings the dialog to the front without
				// leaving it pinned there.
				this.issueAuthInstallListWindow.Topmost = true;
				this.issueAuthInstallListWindow.ReloadAuthInstallInfo();
				this.issueAuthInstallListWindow.Topmost = false;
			}
		}
		/// <summary>
		/// runType is compared case-insensitively. "authinstall" goes on to the restart step and
		/// "restart" goes on to the agreement step; any other value is ignored.
		/// </summary>
		public void AuthInstallShowNextWindow(string runType, string isusfId)
		{
			if (this.issueAuthInstallListWindow != null)
			{
				if ("authinstall".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
				{
					this.issueAuthInstallListWindow.showReStartWindow(isusfId);
				}
				else if ("restart".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
				{
					this.issueAuthInstallListWindow.showAgreeWindow(IssueSelfUpdateSystemUpdateType.AUTHINSTALL.ToString("G"), isusfId);
				}
			}
		}
		public void ReloadSystemUpdateInfo()
		{
			if (this.issueUpdateFileListWindow != null)
			{
				this.issueUpdateFileListWindow.Topmost = true;
				this.issueUpdateFileListWindow.ReloadSystemUpdateInfo();
				this.issueUpdateFileListWindow.Topmost = false;
			}
		}
		/// <summary>
		/// Marks the issue as collected for this user, and CollectResponseHandler updates the
		/// buttons afterwards.
		/// </summary>
		private void btnCollectIssue_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (this._issue == null)
			{
				return;
			}
			Spinner spinner = new Spinner();
			spinner.Owner = this;
			new AsyncRequestExecuter<SimpleResponse>().UseSpinner(spinner).ConfigureRequest(this._issueService.CollectIssue(this._userId, this._issueId, this._accessToken)).UseResponseHander(new Action<SimpleResponse>(this.CollectResponseHandler)).Error(new Action<IRestResponse<SimpleResponse>>(this.CollectRequestErrorHandler)).Execute();
		}
		private void btnCancelCollectIssue_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (this._issue == null)
			{
				return;
			}
			Spinner spinner = new Spinner();
			spinner.Owner = this;
			new AsyncRequestExecuter<SimpleResponse>().UseSpinner(spinner).ConfigureRequest(this._issueService.CancelCollectIssue(this._userId, this._issueId, this._accessToken)).UseResponseHander(new Action<SimpleResponse>(this.CancelCollectResponseHandler)).Error(new Action<IRestResponse<SimpleResponse>>(this.CollectRequestErrorHandler)).Execute();
		}
		/// <summary>
		/// Success is the string status "200". The buttons swap, and _issue.userCollect records the
		/// new state.
		/// </summary>
		private void CollectResponseHandler(SimpleResponse response)
		{
			base.Dispatcher.Invoke(new Action(delegate
			{
				if (response.Status == "200")
				{
					try
					{
						ScpMessageBox.Show(this, base.TryFindResource("CollectSuccess") as string, MessageBoxImage.Asterisk);
						this.btnCancelCollectIssue.Visibility = Visibility.Visible;
						this.btnCollectIssue.Visibility = Visibility.Collapsed;
						this._issue.userCollect = true;
						// Setting DialogResult closes a window shown with ShowDialog and throws
						// otherwise. The catch turns any exception here into the CollectFail
						// message.
						base.DialogResult = new bool?(true);
					}
					catch (Exception)
					{
						ScpMessageBox.Show(this, base.TryFindResource("CollectFail") as string, MessageBoxImage.Hand);
					}
				}
				else
				{
					ScpMessageBox.Show(this, base.TryFindResource("CollectFail") as string, MessageBoxImage.Hand);
				}
			}), new object[0]);
		}
		/// <summary>
		/// Mirror of CollectResponseHandler: it swaps the buttons back, clears userCollect and
		/// closes the dialog the same way.
		/// </summary>
		private void CancelCollectResponseHandler(SimpleResponse response)
		{
			base.Dispatcher.Invoke(new Action(delegate
			{
				if (response.Status == "200")
				{
					try
					{
						ScpMessageBox.Show(this, base.TryFindResource("CancelCollectSuccess") as string, MessageBoxImage.Asterisk);
						this.btnCancelCollectIssue.Visibility = Visibility.Collapsed;
						this.btnCollectIssue.Visibility = Visibility.Visible;
						this._issue.userCollect = false;
						base.DialogResult = new bool?(true);
					}
					catch (Exception)
					{
						ScpMessageBox.Show(this, base.TryFindResource("CancelCollectFail") as string, MessageBoxImage.Hand);
					}
				}
				else
				{
					ScpMessageBox.Show(this, base.TryFindResource("CancelCollectFail") as string, MessageBoxImage.Hand);
				}
			}), new object[0]);
		}
		/// <summary>
		/// Shared by collect and cancel-collect. It logs the error, then shows the general message
		/// from ResponseErrorHelper or the raw error text.
		/// </summary>
		private void CollectRequestErrorHandler(IRestResponse<SimpleResponse> response)
		{
			LoggerUtils.ExceptionLog("Issue", response.ErrorMessage, response.ErrorException);
			string errorMessage;
			if (!ResponseErrorHelper.TryAnalysisGeneralError<SimpleResponse>(response, out errorMessage, null))
			{
				errorMessage = response.ErrorMessage;
			}
			base.Dispatcher.Invoke(new Action(delegate
			{
				ScpMessageBox.Show(errorMessage, MessageBoxImage.Hand);
			}), new object[0]);
		}
	}
}
