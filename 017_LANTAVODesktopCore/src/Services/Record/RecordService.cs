/*
 * Sends each log record to a remote log API as a JSON POST. Every method takes the same steps:
 * build a new RestClient for ApplicationParameter.LogApi plus an endpoint path, serialize the
 * record with JsonHelper into the request body, and start the POST without waiting. No state is
 * kept between calls, so they can be made in any order. The caller never learns whether a record
 * arrived.
 */
using RestSharp;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Core.Services.Record
{
    public class RecordService : IRecordService
    {
        // StartLog表
        public void RecordStartLog(StartLog startLog)
        {
            // The path is appended by plain concatenation, so a LogApi value ending in a slash
            // yields a double slash in the URL.
            var client = new RestClient(ApplicationParameter.LogApi+"/startLogMessage");
            RestRequest request = new RestRequest(Method.POST);
            request.JsonSerializer.ContentType = "application/json; charset=utf-8";
            // A null record is not rejected: the POST is still sent, only without a body.
            if (startLog != null)
            {
                // With ParameterType.RequestBody, RestSharp takes the first argument as the
                // content type of the body.
                request.AddParameter("application/json; charset=utf-8", JsonHelper.SerializeObject(startLog), ParameterType.RequestBody);
            }
            // The returned task is discarded, so the method returns at once and neither the
            // response nor any failure is seen here.
            client.ExecutePostTaskAsync(request);
        }

        // RegisterLog表
        public void RecordRegisterLog(RegisterLog registerLog)
        {
            var client = new RestClient(ApplicationParameter.LogApi + "/registerLogMessage");
            RestRequest request = new RestRequest(Method.POST);
            request.JsonSerializer.ContentType = "application/json; charset=utf-8";
            if (registerLog != null)
            {
                request.AddParameter("application/json; charset=utf-8", JsonHelper.SerializeObject(registerLog), ParameterType.RequestBody);
            }
            client.ExecutePostTaskAsync(request);
        }

        // LoginLog表
        public void RecordLoginLog(LoginLog loginLog)
        {
            var client = new RestClient(ApplicationParameter.LogApi + "/loginLogMessage");
            RestRequest request = new RestRequest(Method.POST);
            request.JsonSerializer.ContentType = "application/json; charset=utf-8";
            if (loginLog != null)
            {
                request.AddParameter("application/json; charset=utf-8", JsonHelper.SerializeObject(loginLog), ParameterType.RequestBody);
            }
            client.ExecutePostTaskAsync(request);
        }

        // OperateLog表
        public void RecordOperateLog(OperateLog operateLog)
        {
            var client = new RestClient(ApplicationParameter.LogApi + "/operationLogMessage");

            RestRequest request = new RestRequest(Method.POST);
            request.JsonSerializer.ContentType = "application/json; charset=utf-8";
            if (operateLog != null)
            {
                request.AddParameter("application/json; charset=utf-8", JsonHelper.SerializeObject(operateLog), ParameterType.RequestBody);
            }
            client.ExecutePostTaskAsync(request);
        }

        // ErrorLog表
        public void RecordErrorLog(ErrorLog errorLog)
        {
            var client = new RestClient(ApplicationParameter.LogApi + "/errorLogMessage");
            RestRequest request = new RestRequest(Method.POST);
            request.JsonSerializer.ContentType = "application/json; charset=utf-8";
            if (errorLog != null)
            {
                request.AddParameter("application/json; charset=utf-8", JsonHelper.SerializeObject(errorLog), ParameterType.RequestBody);
            }
            client.ExecutePostTaskAsync(request);
        }

    }
}
