/*
 * Sends a JSON body by POST to a streaming text endpoint and reads the reply line by line as
 * event-stream text, with a 30-second timeout on the connection and on reads. Blank lines end a
 * block: the block's lines that start with "data:" lose that prefix, are trimmed, are joined with
 * newlines and go to onEvent. The caller-supplied isForceStop is polled after the body is sent and
 * before each line is handled. Errors, timeouts and cancellation are reported through onCompleted
 * rather than thrown, and success means at least one block had action "answer".
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.StreamReply.Model;

namespace LANTAVO.Desktop.RestfulService.StreamReply
{
    /// <summary>
    /// Represents the implementation of the Stream service
    /// </summary>
    public class StreamReplyService : IStreamReplyService
    {
        /// <summary>
        /// Source name passed to every LogHelper call in this class.
        /// </summary>
        private const string LOG_NAME = "StreamReplyService";

        /// <summary>
        /// Search knowledge base data from es-cloud-knowhow-issues.
        /// </summary>
        /// <param name="token">token</param>
        /// <param name="jsonData">jsonData</param>
        /// <param name="onEvent">onEvent</param>
        /// <param name="onCompleted">onCompleted</param>
        public void IndepthAiSearch(
            string token,
            string askSessionId,
            string jsonData,
            Action<string> onEvent,
            Action<CompletionResult> onCompleted,
            Func<bool> isForceStop = null)
        {
            try
            {
                // Set to true once any decoded block deserializes with Action "answer"; if it
                // stays false, the final result reports "no answer."
                bool isSuccess = false;
                StringBuilder url = new StringBuilder();
                url.Append(ApplicationParameter.EsCloudIssueApi);
                url.Append("/api/ai/text/stream");
                // Captured before the token and askSessionId are appended, so the operation log
                // records the endpoint without them.
                string logUrl = url.ToString();
                url.Append("?token=");
                url.Append(token);
                // The session id is added only when non-empty, so a new conversation sends only
                // the token.
                if (!String.IsNullOrEmpty(askSessionId))
                {
                    url.Append("&askSessionId=");
                    url.Append(askSessionId);
                }
                // 30 * 1000 = 30000 ms, used for the request Timeout, the ReadWriteTimeout and the
                // response stream's ReadTimeout.
                int reqTimeout = 30 * 1000;

                string requestUrl = url.ToString();

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUrl);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Timeout = reqTimeout;
                request.ReadWriteTimeout = reqTimeout;
                LogHelper.OperationLog(LOG_NAME, "IndepthAiSearch  api: " + logUrl + " body: " + jsonData);

                byte[] datas = Encoding.UTF8.GetBytes(jsonData);
                // The using block closes the request stream once the body is written, before
                // GetResponse is called.
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(datas, 0, datas.Length);
                }
                // This first cancellation check runs before waiting for the response; cancellation
                // counts as Success true with CancelQuery true, not as an error.
                if (isForceStop != null && isForceStop())
                {
                    onCompleted(new CompletionResult()
                    {
                        Success = true,
                        CancelQuery = true,
                        Error = "Cancel query."
                    });
                    return;
                }
                // For an error status code, GetResponse throws a WebException, which is handled by
                // the catch below that reads the error body.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream resStream = response.GetResponseStream())
                {
                    // Setting ReadTimeout on a stream that cannot time out throws, so it is only
                    // set when CanTimeout is true.
                    if (resStream.CanTimeout)
                    {
                        resStream.ReadTimeout = reqTimeout;
                    }
                    using (var reader = new StreamReader(resStream, Encoding.UTF8))
                    {
                        StringBuilder sb = new StringBuilder();
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Checked before each line, so a stop request takes effect only when a
                            // line arrives or the read times out.
                            if (isForceStop != null && isForceStop())
                            {
                                onCompleted(new CompletionResult()
                                {
                                    Success = true,
                                    CancelQuery = true,
                                    Error = "Cancel query."
                                });
                                return;
                            }
                            if (string.IsNullOrWhiteSpace(line)) //为空代表这一块一个chunk传输完成
                            {
                                // sb was filled with AppendLine, so splitting on newlines gives
                                // back the block's lines; RemoveEmptyEntries drops empty pieces.
                                string[] temps = sb.ToString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                                StringBuilder json = new StringBuilder();
                                foreach (var item in temps)
                                {
                                    // Lines without the "data:" prefix are ignored. Example:
                                    // "data: {\"action\":\"answer\"}" becomes {"action":"answer"},
                                    // because Substring(5) removes the five characters "data:" and
                                    // Trim removes the space.
                                    if (item.StartsWith("data:"))
                                    {
                                        // Several data lines in one block are joined by "\n", so
                                        // "data: a" and "data: b" give "a\nb".
                                        if (json.Length > 0)
                                        {
                                            json.Append("\n");
                                        }
                                        json.Append(item.Substring(5).Trim());
                                    }
                                }
                                // A block with no data lines raises no event.
                                if (json.Length > 0)
                                {
                                    // Deserialization only checks Action; onEvent gets the raw
                                    // joined text whether or not an object came back.
                                    StreamDataVO streamDataVO = JsonHelper.DeserializeJsonToObject<StreamDataVO>(json.ToString(), false);
                                    if (streamDataVO != null && streamDataVO.Action == "answer")
                                    {
                                        isSuccess = true;
                                    }
                                    onEvent(json.ToString());
                                }                                
                                // Clearing sb starts the next block empty, and continue keeps the
                                // blank separator line out of it.
                                sb.Clear();
                                continue;
                            }
                            sb.AppendLine(line);
                        }
                        // Handles a final block that the stream ended without a trailing blank
                        // line, using the same steps, so its data still reaches onEvent.
                        if (sb.Length > 0)  //结束
                        {
                            string[] temps = sb.ToString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                            StringBuilder json = new StringBuilder();
                            foreach (var item in temps)
                            {
                                if (item.StartsWith("data:"))
                                {
                                    if (json.Length > 0)
                                    {
                                        json.Append("\n");
                                    }
                                    json.Append(item.Substring(5).Trim());
                                }
                            }
                            if (json.Length > 0)
                            {
                                StreamDataVO streamDataVO = JsonHelper.DeserializeJsonToObject<StreamDataVO>(json.ToString(), false);
                                if (streamDataVO != null && streamDataVO.Action == "answer")
                                {
                                    isSuccess = true;
                                }
                                onEvent(json.ToString());
                            }
                        }
                        // Reached only after the stream ends without cancellation.
                        onCompleted(new CompletionResult()
                        {
                            Success = isSuccess,
                            CancelQuery = false,
                            Error = isSuccess ? null : "no answer."
                        });
                    }
                }
            }
            catch (WebException webEx)
            {
                // A timeout while connecting, sending or waiting for the response gives the same
                // "ReadWrite Timeout." message as a timeout while reading.
                if (webEx.Status == WebExceptionStatus.Timeout)
                {
                    onCompleted(new CompletionResult()
                    {
                        Success = false,
                        CancelQuery = false,
                        Error = "ReadWrite Timeout."
                    });
                }
                else if (webEx.Response != null)
                {
                    // The server sent an error response: its body is read and reported as
                    // "StatusCode:body", for example "InternalServerError:" followed by the text
                    // for a 500.
                    using (HttpWebResponse response = (HttpWebResponse)webEx.Response)
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string errorContent = reader.ReadToEnd();

                        onCompleted(new CompletionResult()
                        {
                            Success = false,
                            CancelQuery = false,
                            Error = response.StatusCode.ToString() + ":" + errorContent
                        });
                    }
                }
                else
                {                    
                    // Failures with no response at all report the full exception text.
                    onCompleted(new CompletionResult()
                    {
                        Success = false,
                        CancelQuery = false,
                        Error = webEx.ToString()
                    });
                }
                LogHelper.ExceptionLog(LOG_NAME, "IndepthAiSearch error: ", webEx);
            }
            catch (IOException ioEx)
            {
                // When the IOException wraps a WebException with Timeout status, as checked here,
                // it is mapped to the same timeout message as the WebException branch.
                var webEx = ioEx.InnerException as WebException;
                if (webEx != null && webEx.Status == WebExceptionStatus.Timeout)
                {
                    onCompleted(new CompletionResult()
                    {
                        Success = false,
                        CancelQuery = false,
                        Error = "ReadWrite Timeout."
                    });
                }
                else
                {
                    onCompleted(new CompletionResult()
                    {
                        Success = false,
                        CancelQuery = false,
                        Error = ioEx.Message
                    });
                }               
                LogHelper.ExceptionLog(LOG_NAME, "IndepthAiSearch error: ", ioEx);
            }
            catch (Exception ex)
            {
                // This also catches exceptions thrown by the onEvent callback, because it runs
                // inside the try.
                LogHelper.ExceptionLog(LOG_NAME, "IndepthAiSearch error: ", ex);
                onCompleted(new CompletionResult()
                {
                    Success = false,
                    CancelQuery = false,
                    Error = ex.ToString()
                });
            }
        }
    }
}
