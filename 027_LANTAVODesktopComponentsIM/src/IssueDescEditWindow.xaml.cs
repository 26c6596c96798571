/*
 * Lets the user edit an issue's description and save it to the server. The IssueInfo constructor
 * remembers the starting text in oriDesc and shows the current text in the text box. Submit
 * rejects blank input, writes the box's text into the shared issueInfo object, and sends an
 * asynchronous update with the current user's access token while a spinner owned by this window is
 * shown. The response and error callbacks go through the Dispatcher before showing a message box
 * or closing. Success logs the before and after text and closes the window, and any failure leaves
 * it open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Common;
using RestSharp;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// IssueDescEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IssueDescEditWindow : WindowBase
    {
        /// <summary>
        /// Default instance used only by the parameterless constructor; the other constructor
        /// replaces it with the caller's object, so edits reach that object directly.
        /// </summary>
        public IssueInfo issueInfo = new IssueInfo();
        /// <summary>
        /// Starting description, kept only so the success log can record both the old and the new
        /// text.
        /// </summary>
        public string oriDesc;
        public IssueDescEditWindow()
        {
            InitializeComponent();
            this.texDescription.Text = this.issueInfo.Issuedescription;
            this.SubTitle = "";            
        }

        public IssueDescEditWindow(IssueInfo issueInfo)
        {
            InitializeComponent();           
            // The `as string` cast yields null if the resource is missing or is not a string.
            this.Title = TryFindResource("IssueDescTitle") as string;
            this.issueInfo = issueInfo;
            // Captured before any editing so it still holds the pre-edit text at submit time.
            this.oriDesc = issueInfo.Issuedescription;
            this.texDescription.Text = this.issueInfo.Issuedescription;
            this.SubTitle = "";

            //行间距
            TextBlock.SetLineHeight(this.texDescription, 32);
            
        }

        private void btncanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {           
            this.Close();
        }

        private void btnSubmit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Whitespace-only text such as "   " trims to "" and is rejected, but accepted text is
            // saved untrimmed.
            if (this.texDescription.Text.Trim() == "")
            {
                ScpMessageBox.Show(TryFindResource("IssueDescEmpty") as string, MessageBoxImage.Asterisk);
                return;
            }                    
            // The caller's IssueInfo takes the new text before the request is sent, so it keeps
            // that text even if the update later fails.
            this.issueInfo.Issuedescription = this.texDescription.Text;
                              
            IIssueService Ichatservice = new IssueService();
            Spinner spinner = new Spinner();
            spinner.Owner = this;
            // The spinner shows while the update runs; the request is built with the issue and the
            // CurrentUser access token taken from ChatConst.
            new AsyncRequestExecuter<SimpleResponse>().UseSpinner(spinner)
                 .ConfigureRequest(Ichatservice.UpdateIssueDescription(this.issueInfo, IM.ChatConst.CurrentUser.AccessToken))
                 .UseResponseHander(res =>
                 {
                     // Marshals to the window's thread so the message box, resource lookup and
                     // Close run where the window lives.
                     this.Dispatcher.Invoke(new Action(() =>
                     {
                         if (res != null)
                         {
                             // Only Code "0" counts as success; any other code shows the failure
                             // message and logs ErrMsg.
                             if (res.Code == "0")
                             {
                                 ScpMessageBox.Show(TryFindResource("UpdateIssueDescSuccess") as string, MessageBoxImage.Asterisk);
                                 LogHelper.OperationLog("IssueDescEditWindow", "IssueId" + this.issueInfo.IssueId + " Update Description Success." + "before=" + this.oriDesc + " after=" + this.issueInfo.Issuedescription);
                                 this.Close();
                             }
                             else
                             {
                                 ScpMessageBox.Show(TryFindResource("UpdateIssueDescFailed") as string, MessageBoxImage.Asterisk);
                                 LogHelper.ExceptionLog("IssueDescEditWindow", "Update Description error", res.ErrMsg);
                             }
                         }
                         else
                         {
                             ScpMessageBox.Show(TryFindResource("UpdateIssueDescFailed") as string, MessageBoxImage.Asterisk);
                             // A null response body is treated as a failure without touching res.
                             LogHelper.ExceptionLog("IssueDescEditWindow", "Update Description error", "res is null");
                         }
                     }));
                 }).Error(response =>
                 {
                     // Transport or HTTP errors: the exception is logged when present, and the raw
                     // response content is logged in every case.
                     if (response.ErrorException != null)
                     {
                         LogHelper.ExceptionLog("Chat", "update Description error", response.ErrorException);
                     }
                     LogHelper.ExceptionLog("Chat", "update Description error", response.Content);
                     this.Dispatcher.Invoke(new Action(() =>
                     {
                         string error;
                         // Prefers a message parsed from the response; when none can be parsed,
                         // falls back to the ConnectError resource text.
                         if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out error))
                         {

                             error = TryFindResource("ConnectError") as string;
                         }
                         ScpMessageBox.Show(error, MessageBoxImage.Error);
                     }));
                 })
                 .Execute();
   

        }
    }
}
