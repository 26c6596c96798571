/*
 * Collects a rejection reason, posts it as feedback through a REST service, then reports the
 * outcome and closes. The OK handler refuses blank text, then sends the trimmed text with the
 * session's service code and user id while a spinner is shown. The response and error handlers
 * only write logs and set a captured flag. The finally handler reads that flag on the window's
 * dispatcher to choose between a success and a failure message. Cancel just logs and closes.
 */
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;

namespace LANTAVO.Desktop.Components.Core
{
    public partial class EsclientRejectWindow : WindowBase
    {
        /// <summary>
        /// 日志类别名称
        /// </summary>
        private const string LOG_NAME = "EsclientRejectWindow";

        /// <summary>
        /// Initializes a new instance of the <see cref="EsclientRejectWindow" /> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public EsclientRejectWindow(Window owner)
        {
            this.InitializeComponent();
            if (owner != null)
            {
                this.Owner = owner;
            }
            // If the resource is missing or is not a string, the cast gives a null title.
            this.Title = this.TryFindResource("rejectTitle") as string;

        }


        //Cancel button click event.
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The window closes without setting DialogResult, so ShowDialog returns false to the
            // caller.
            this.writeLog("EsClient Auto Reject to Cancel");
            this.Close();
        }
        
        //OK button click event.
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            
            string rejectMsg = tblReject.Text;
            // Empty or whitespace-only text shows a prompt and sends no request.
            if (string.IsNullOrWhiteSpace(rejectMsg))
            {
                ScpMessageBox.Show(this.TryFindResource("rejectContent2") as string, MessageBoxImage.Information);
                return;
            }
            writeLog("EsClient Auto Reject to OK-" + rejectMsg);
            RestfulService.Esclientservice.IEsclientserviceBaseService service = new RestfulService.Esclientservice.Implement.EsclientserviceBaseService();
            // The spinner is owned by this window and is handed to the executer for the length of
            // the request.
            Spinner spinner = new Spinner();
            spinner.Owner = this;
            LANTAVO.Desktop.Core.Session.UserSession session = LANTAVO.Desktop.Core.Session.UserSession.Current;

            var serviceCode = session.ServiceCode;
            var userId = session.UserId;
            // Builds a shared log prefix such as "serviceCode:S1 userId:U1 send feedback". The
            // response and error handlers append the outcome to it.
            StringBuilder sbContent = new StringBuilder("serviceCode:");
            sbContent.Append(serviceCode);
            sbContent.Append(" userId:");
            sbContent.Append(userId);
            sbContent.Append(" send feedback");

            // The response handler sets this flag only when the request succeeds, and the finally
            // handler reads it to choose the message.
            bool isSuccess = false;

            new AsyncRequestExecuter<RestfulService.ResponseBase>()
                    .UseSpinner(spinner)
                    .ConfigureRequest(service.postFeedback(session.ServiceCode,session.UserId, rejectMsg.Trim()))
                    .UseResponseHander(res =>
                    {
                        // A null response is logged as a failure along with the current stack
                        // trace.
                        if(null == res)
                        {
                            sbContent.Append(" fail, response is empty.");
                            LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, sbContent.ToString(), new StackTrace().ToString());
                            return;
                        }

                        string code = res.Code;
                        // Only the string code "0" counts as success. Any other code is logged
                        // together with the server's ErrMsg.
                        if(code != "0")
                        {
                            sbContent.Append(" fail, code is ");
                            sbContent.Append(code);
                            LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, sbContent.ToString(), res.ErrMsg);
                            return;
                        }

                        isSuccess = true;
                    })
                    .Error(response => {
                        // The detail text is the exception, if there is one, followed by the raw
                        // response content.
                        Exception exception = response.ErrorException;
                        StringBuilder sbContentDetail = new StringBuilder();
                        if (exception != null)
                        {
                            sbContentDetail.AppendLine(exception.ToString());
                        }
                        sbContentDetail.Append(response.Content);

                        string errorMsg;

                        // TryAnalysisGeneralError may supply errorMsg. When it returns false, the
                        // fallback message is the prefix plus " error.".
                        if (!RestfulService.ResponseErrorHelper
                            .TryAnalysisGeneralError(response,out errorMsg, sbContent.ToString()))
                        {
                            sbContent.Append(" error.");
                            errorMsg = sbContent.ToString();                                
                        }

                        LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, errorMsg, sbContentDetail.ToString());
                    })
                    .SetFinallyHandler(() =>
                    {
                        // The finally work runs on the window's dispatcher. Both branches close
                        // the window and only the message differs. DialogResult is not set.
                        this.Dispatcher.Invoke(new Action(() =>
                         {
                             if (isSuccess)
                             {
                                 ScpMessageBox.Show(this.TryFindResource("SendFeedbackSuccess") as string, MessageBoxImage.Information);
                                 this.Close();
                             }
                             else
                             {
                                 ScpMessageBox.Show(this.TryFindResource("SendFeedbackFail") as string, MessageBoxImage.Hand);
                                 this.Close();
                             }
                         }));
                    })
                    .Execute();
        }

        //--埋点--
        private void writeLog(string content)
        {
            // Prefixes the customer service code, so "S1" and "X" give "S1-X". The entry is logged
            // under this window's category.
            content = LANTAVO.Desktop.Core.ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode + "-" + content;
            RestfulService.Record.RecordLogWriteHelper.AddOperationLog(
                content, 
                "EsClient Auto Install Result",
                LOG_NAME,
                null,
                true);
        }
    }
}
