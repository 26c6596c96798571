/*
 * Asks the text customer service whether a product is currently in working time and waits for the
 * executer to finish before returning. The result has three states. It is false for a blank
 * product code, with no request sent. It is the service's value when the response carries one. It
 * is null when no value arrives, whether the response is empty or the request fails. One
 * TextCustomerService instance is created on first use and kept in a static field for all later
 * calls.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.MessageCenter.Implement;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.MessageCenter
{
    public class WorkingTimeUtils
    {
        public static bool? IsWorkingDay(string productCode, string accessToken, string serviceRegion)
        {
            if (string.IsNullOrWhiteSpace(productCode))
            {
                LogHelper.OperationLog(TextChatLogHead.Chat, "not working day by productCode is empty.");
                return false;
            }
                
            // Stays null unless the response handler assigns it, which is how the empty and error
            // paths end up returning null.
            bool? resultValue = null;
            // resultValue is read as soon as ExecuteSynch returns, so a value is seen only if the
            // response handler has already run by then.
            new AsyncRequestExecuter<bool?>()
                .ConfigureRequest(TextCustomerSrv.CheckWorkTime(productCode, accessToken,serviceRegion))
                .UseResponseHander((res) =>
                {
                    if (!res.HasValue)
                    {
                        LogHelper.ExceptionLog(TextChatLogHead.Chat, productCode + " check work time fail, response is empty", new System.Diagnostics.StackTrace().ToString());
                        return;
                    }
                    resultValue = res.Value;
                })
                .Error((response) =>
                {
                    // The error log holds the exception text on its own line, if there is one,
                    // followed by the raw response content.
                    System.Text.StringBuilder strb = new System.Text.StringBuilder();
                    Exception exception = response.ErrorException;
                    if (exception != null)
                    {
                        strb.AppendLine(exception.ToString());
                    }
                    strb.Append(response.Content);
                    LogHelper.ExceptionLog(TextChatLogHead.Chat, productCode + " check work time error.", strb.ToString());
                })
                .SetRetryHandler(3, new Func<Task<RestSharp.IRestResponse<bool?>>>(() =>
                {
                    return TextCustomerSrv.CheckWorkTime(productCode, accessToken, serviceRegion);
                }))
                .ExecuteSynch(false);

            return resultValue;
        }

        private static ITextCustomerService _textCustomerSrv;

        private static ITextCustomerService TextCustomerSrv
        {
            get
            {
                // Created on first use and then reused by every call, since the field is static.
                if (_textCustomerSrv == null)
                {
                    _textCustomerSrv = new TextCustomerService();
                }
                return _textCustomerSrv;
            }
        }
    }
}
