using System;
using System.Threading;
using System.Threading.Tasks;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.WPF.Utility;
using RestSharp;
using Xunit;

namespace LANTAVO.Tests
{
    /// <summary>The ways the tests run a call to its end; a test file takes them with "using static LANTAVO.Tests.TestRuns;".</summary>
    public static class TestRuns
    {
        /// <summary>Runs the request as callers do (001 AsyncRequestExecuter) and returns the handed-on data.</summary>
        public static T Run<T>(Task<IRestResponse<T>> request)
        {
            T data = default(T);
            IRestResponse<T> failure = null;
            new AsyncRequestExecuter<T>().ConfigureRequest(request).UseResponseHander(d => data = d).Error(r => failure = r).ExecuteSynch(true);
            Assert.True(failure == null, failure == null ? null : failure.StatusCode + " " + failure.Content + " " + failure.ErrorException);
            return data;
        }

        /// <summary>Starts the transfer and waits until it has ended (Completed, or Failed after it).</summary>
        public static void Run<T>(ISupportTransmissionChanged<T> transfer, Action start) where T : EventArgs
        {
            using (var ended = new ManualResetEventSlim())
            {
                transfer.Completed += (s, e) => ended.Set();
                transfer.Failed += (s, e) => ended.Set();
                start();
                Assert.True(ended.Wait(60000), "the transfer did not end");
            }
        }
    }
}
