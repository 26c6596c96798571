/*
 * Tests the AsyncRequestExecuter builder chain without a network. Each request is a task that has
 * already finished, is delayed or has faulted. Handlers record what they received, so the routing
 * can be checked. Runs that are not blocking signal the end of their work through the finally
 * handler.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using LANTAVO.Desktop.WPF.Utility;
using RestSharp;
using Xunit;

namespace LANTAVO.Tests
{
    public class WPFUtilityTests
    {
        private static Task<IRestResponse<string>> Respond(HttpStatusCode status, string data)
        {
            // Already-completed task holding a response with the given status and data.
            return Task.FromResult<IRestResponse<string>>(new RestResponse<string> { StatusCode = status, Data = data });
        }

        [Fact]
        public void AsyncRequestExecuter_HandsTheDataToTheHandler_AndAFailureToTheErrorHandler()
        {
            string received = null;
            IRestResponse<string> failed = null;
            var finallyCount = 0;

            // ExecuteSynch(true) returns only after the handlers have run, so the asserts can
            // follow at once.
            new AsyncRequestExecuter<string>()
                .ConfigureRequest(Respond(HttpStatusCode.OK, "payload"))
                .UseResponseHander(data => received = data)
                .Error(response => failed = response)
                .SetFinallyHandler(() => finallyCount++)
                .ExecuteSynch(true);
            Assert.Equal("payload", received);
            Assert.Null(failed);

            // A 500 response goes to Error only. The response handler never runs, so received
            // keeps "payload".
            new AsyncRequestExecuter<string>()
                .ConfigureRequest(Respond(HttpStatusCode.InternalServerError, null))
                .UseResponseHander(data => received = "wrong")
                .Error(response => failed = response)
                .SetFinallyHandler(() => finallyCount++)
                .ExecuteSynch(true);
            Assert.Equal("payload", received);
            Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
            // The finally handler ran once for the success and once for the failure.
            Assert.Equal(2, finallyCount);
        }

        [Fact]
        public void AsyncRequestExecuter_SendsAnExceptionOfTheHandlerToTheErrorHandler()
        {
            IRestResponse<string> failed = null;
            // The exception from the response handler ends up as the ErrorException of the
            // response given to Error.
            new AsyncRequestExecuter<string>()
                .ConfigureRequest(Respond(HttpStatusCode.OK, "payload"))
                .UseResponseHander(data => { throw new InvalidOperationException("handler broke"); })
                .Error(response => failed = response)
                .ExecuteSynch(true);

            Assert.Equal("handler broke", failed.ErrorException.Message);
        }

        [Fact]
        public void AsyncRequestExecuter_RetriesAFailedRequest_ThenHandsOnTheData()
        {
            string received = null;
            var retries = 0;
            var done = new TaskCompletionSource<bool>();
            // The first attempt returns 502. One retry is allowed, and it returns a new completed
            // 200 task.
            new AsyncRequestExecuter<string>()
                .ConfigureRequest(Respond(HttpStatusCode.BadGateway, null))
                .SetRetryHandler(1, () => { retries++; return Respond(HttpStatusCode.OK, "second"); })
                .UseResponseHander(data => received = data)
                .SetFinallyHandler(() => done.TrySetResult(true))
                .Execute(false);

            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(15)));
            Assert.Equal(1, retries);
            Assert.Equal("second", received);
        }

        [Fact]
        public void AsyncRequestExecuter_EndsAWaitThatOutlastsTheTimeout_WithATimeoutError()
        {
            // This response arrives after 3000 ms, well past the 200 ms timeout set below.
            var late = Task.Delay(3000).ContinueWith(_ => (IRestResponse<string>)new RestResponse<string> { StatusCode = HttpStatusCode.OK, Data = "late" });
            string received = null;
            IRestResponse<string> failed = null;
            new AsyncRequestExecuter<string>()
                .ConfigureRequest(late)
                .SetRequestTimeOut(200)
                .UseResponseHander(data => received = data)
                .Error(response => failed = response)
                .ExecuteSynch(true);

            Assert.Null(received);
            // The timeout reaches Error as a TimeoutException, and the late data is never handed
            // on.
            Assert.IsType<TimeoutException>(failed.ErrorException);
        }

        [Fact]
        public void AsyncRequestExecuter_HandsAFaultedRequestToTheErrorHandler_InABackgroundRun()
        {
            IRestResponse<string> failed = null;
            var done = new TaskCompletionSource<bool>();
            // A task that has already faulted stands for a request that threw.
            new AsyncRequestExecuter<string>()
                .ConfigureRequest(Task.FromException<IRestResponse<string>>(new WebException("server down")))
                .Error(response => failed = response)
                .SetFinallyHandler(() => done.TrySetResult(true))
                .Execute(false);

            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(15)));
            Assert.NotNull(failed);
            // Checks ToString rather than Message, so the text matches whether the WebException is
            // the error itself or an inner one.
            Assert.Contains("server down", failed.ErrorException.ToString());
        }
    }
}
