/*
 * Wraps RestSharp so that each call builds a fresh RestClient bound to the stored Url and a fresh
 * RestRequest for one HTTP verb, attaches parameters or a body in the way the chosen method
 * describes, and hands both to GetExecuteTask, which starts the asynchronous execution and returns
 * its task. The client's response handlers and the request's body serializer are all
 * ZentelixJsonSerializer instances built from the same HasDerivedType and IsCamelCase flags, so
 * JSON going out and coming back follows one setting fixed at construction. When NeedLog is on, a
 * background task formats the verb, the base URL and, if LogAllParameters is set, the request
 * parameters, leaving out Accept and Authorization, and writes them through LogHelper under
 * LogName. The file also declares small transport types: a generic result wrapper, a
 * dictionary-backed request and a string-only response base.
 */
using Newtonsoft.Json;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Serializer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService
{
    /// <summary>
    /// Holds only configuration set in the constructor and creates no shared client, so concurrent
    /// calls on one instance build separate RestClient and RestRequest objects.
    /// </summary>
    public class RestAsyncExecuter
    {
        /// <summary>
        /// 设置默认Log名称
        /// </summary>
        private const string LOG_NAME = "RestAsyncExecuter";
        /// <summary>
        /// Parameter names compared case-insensitively in SaveExecuteLog so that Accept and
        /// Authorization values are not written to the log.
        /// </summary>
        private const string ACCEPTSTRING = "ACCEPT";
        private const string AUTHORIZATIONSTRING = "Authorization";
        /// <summary>
        /// Backing field for LogName, filled only through the LogName setter, so it is never null
        /// or blank after construction.
        /// </summary>
        private string _logName;
        /// <summary>
        /// 请求的Api地址
        /// </summary>
        private string Url { get; set; }
        /// <summary>
        /// 序列化是否包含派生类内容
        /// </summary>
        private bool HasDerivedType
        {
            get;
            set;
        }
        /// <summary>
        /// 是否需要驼峰式命名
        /// </summary>
        private bool IsCamelCase
        {
            get;
            set;
        }
        /// <summary>
        /// 是否需要进行通讯日志记录
        /// </summary>
        private bool NeedLog
        {
            get;
            set;
        }
        /// <summary>
        /// 获取写入的Log文件名称
        /// </summary>
        private string LogName
        {
            get
            {
                return _logName;
            }
            set
            {
                // A null, empty or whitespace name falls back to LOG_NAME, so passing logName ""
                // or "  " logs under "RestAsyncExecuter".
                if (string.IsNullOrWhiteSpace(value)) { value = LOG_NAME; }
                _logName = value;
            }
        }
        /// <summary>
        /// 是否记录所有的请求参数
        /// </summary>
        private bool LogAllParameters
        {
            get;
            set;
        }

        /// <summary>
        /// A call with only a url binds to this overload rather than the optional-parameter one,
        /// because C# prefers the candidate that needs no omitted defaults; both give the same
        /// settings.
        /// </summary>
        public RestAsyncExecuter(string url)
            : this(url, false, false, false, LOG_NAME, true)
        { }

        /// <summary>
        /// The flags are stored once and read by every later request, so changing serialization or
        /// logging behaviour needs a new instance.
        /// </summary>
        public RestAsyncExecuter(string url, bool hasDerivedType = false, bool isCamelCase = false, bool needLog = false, string logName = LOG_NAME, bool logAllParameters = true)
        {
            Url = url;
            HasDerivedType = hasDerivedType;
            IsCamelCase = isCamelCase;
            NeedLog = needLog;
            LogName = logName;
            LogAllParameters = logAllParameters;
        }

        //使用GET,不带参数
        public Task<IRestResponse> ExecuteGetTask()
        {
            // The request has no resource path, so the full target address is the Url handed to
            // the client.
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.GET);
            return GetExecuteTask(restClient, restRequest);
        }
        //使用GET,只带queryParameter查询参数
        public Task<IRestResponse> ExecuteGetParamTask(params Parameter[] parameters)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.GET);
            // A null or empty array sends the request bare; each Parameter keeps its own type, so
            // one array can mix query, URL segment and header entries.
            if (parameters != null && parameters.Length > 0)
            {
                foreach (var p in parameters)
                {
                    restRequest.AddParameter(p);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }
        //使用GET,只带queryParameter查询参数
        public Task<IRestResponse> ExecuteGetQueryParamTask(IDictionary<string, string> dic)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.GET);
            // Each pair goes into the query string; a null or empty dictionary adds nothing, and
            // dictionary keys cannot repeat.
            if (dic != null && dic.Count > 0)
            {
                foreach (var p in dic)
                {
                    restRequest.AddQueryParameter(p.Key, p.Value);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }
        //使用GET,带请求数据（此处廖用JsonSerialize序列化）
        public Task<IRestResponse> ExecuteGetTask<T>(T t)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.GET);
            // A null value sends no body and no Content-Type header; otherwise AddJsonBody
            // serializes t with the request's ZentelixJsonSerializer.
            if (t != null)
            {
                restRequest.AddHeader("Content-Type", "application/json; charset=utf-8");
                restRequest.AddJsonBody(t);
            }
            return GetExecuteTask(restClient, restRequest);
        }
        //使用GET,带请求数据
        public Task<IRestResponse> ExecuteGetTask(string requestData)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.GET);
            // A string argument resolves to this non-generic overload rather than
            // ExecuteGetTask<T>, because C# prefers the exact non-generic match; unlike the
            // generic form it sets no explicit Content-Type header.
            if (requestData != null)
            {
                restRequest.AddJsonBody(requestData);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        //使用POST，不需要body body(无表单)
        public Task<IRestResponse> ExecutePostTask()
        {
            // Sends a POST with no parameters or body, unlike ExecutePostStringTask(null), which
            // reaches the same result by skipping the body.
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.POST);
            return GetExecuteTask(restClient, restRequest);
        }

        //使用POST, query和path查询参数，不需要body body(无表单)
        public Task<IRestResponse> ExecutePostParamTask(params Parameter[] parameters)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.POST);
            // Same handling as ExecuteGetParamTask, but on POST any parameter of the GetOrPost
            // type is sent in the form body rather than the query string.
            if (parameters != null && parameters.Length > 0)
            {
                foreach (var p in parameters)
                {
                    restRequest.AddParameter(p);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        //使用POST,只带queryParameter参数
        public Task<IRestResponse> ExecutePostQueryParamTask(IDictionary<string, string> dic)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.POST);
            // The values stay in the query string even on POST, because AddQueryParameter fixes
            // their placement.
            if (dic != null && dic.Count > 0)
            {
                foreach (var p in dic)
                {
                    restRequest.AddQueryParameter(p.Key, p.Value);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        //使用Post，请求数据(Json序列化)
        public Task<IRestResponse> ExecutePostTask<T>(T t)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.POST);
            // The header is only added when there is a body, so ExecutePostTask<T>(null) sends a
            // POST with neither.
            if (t != null)
            {
                restRequest.AddHeader("Content-Type", "application/json; charset=utf-8");
                restRequest.AddJsonBody(t);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        //使用Post，请求数据（Json格式）
        public Task<IRestResponse> ExecutePostJsonTask<T>(T t)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.POST);
            // Sets the content type on the request's serializer even when t is null and no body is
            // attached.
            restRequest.JsonSerializer.ContentType = "application/json; charset=utf-8";
            if (t != null)
            {
                // The object is serialized here by JsonHelper with a fixed date pattern, not by
                // the request's JsonSerializer, and the text goes in as a RequestBody parameter
                // named after the content type, so RestSharp sends it unchanged.
                restRequest.AddParameter("application/json; charset=utf-8", JsonHelper.SerializeObject(t, true, false, "yyyy-MM-dd HH:mm:ss"), ParameterType.RequestBody);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        //使用Post，请求数据（FormUrlEncoder格式）
        public Task<IRestResponse> ExecutePostFormTask<T>(T t)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.POST);
            // The form Content-Type header is added before the null check, so a null t still posts
            // an empty request carrying that header.
            restRequest.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            if (t != null)
            {
                // Each name and value pair returned for t becomes one form parameter below, in the
                // order SimpleGetFieldAndValues yields them.
                var formValues = LANTAVO.Common.Extensions.EntityExtensions.SimpleGetFieldAndValues(t);
                foreach (var kv in formValues)
                {

                    // With the POST method these plain parameters are encoded into the request
                    // body as form fields.
                    restRequest.AddParameter(kv.Key, kv.Value);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }
        //使用Post，请求数据（FormUrlEncoder格式）
        public Task<IRestResponse> ExecutePostFormDicTask<T>(T t) where T : IDictionary<string, object>
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.POST);
            restRequest.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            if (t != null)
            {
                // Each dictionary entry becomes one form field; the T : IDictionary<string,
                // object> constraint lets callers pass their own dictionary types without a copy.
                foreach (var kv in t)
                {
                    restRequest.AddParameter(kv.Key, kv.Value);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }
        //使用Post，请求数据
        public Task<IRestResponse> ExecutePostTask(string requestData)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.POST);
            // The string goes through the same AddJsonBody path as the object overloads and is
            // never parsed here, so the caller must supply text in the shape the server expects.
            if (requestData != null)
            {
                restRequest.AddJsonBody(requestData);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        //使用Post,请求数据为字符窜
        public Task<IRestResponse> ExecutePostStringTask(string requestData)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.POST);
            if (requestData != null)
            {
                // Sends the string as a raw body whose content type is the parameter name, so it
                // is neither quoted nor escaped as JSON.
                restRequest.AddParameter("text/plain; charset=utf-8", requestData, ParameterType.RequestBody);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        //使用Delete,不带请求数据
        public Task<IRestResponse> ExecuteDeleteTask()
        {
            // DELETE with no parameters or body; all the DELETE variants below mirror their GET
            // and POST counterparts.
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.DELETE);
            return GetExecuteTask(restClient, restRequest);
        }

        //使用Delete,带Url参数
        public Task<IRestResponse> ExecuteDeleteParamTask(params Parameter[] parameters)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.DELETE);
            // A null or empty array leaves the DELETE request without parameters.
            if (parameters != null && parameters.Length > 0)
            {
                foreach (var p in parameters)
                {
                    restRequest.AddParameter(p);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        //使用Delete,只带queryParameter查询参数
        public Task<IRestResponse> ExecuteDeleteQueryParamTask(IDictionary<string, string> dic)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.DELETE);
            // Query values are added one by one in dictionary enumeration order.
            if (dic != null && dic.Count > 0)
            {
                foreach (var p in dic)
                {
                    restRequest.AddQueryParameter(p.Key, p.Value);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        //使用Delete,带请求数据（此处廖用JsonSerialize序列化）
        public Task<IRestResponse> ExecuteDeleteTask<T>(T t) where T : class
        {
            // The class constraint rules out value types here, unlike ExecuteGetTask<T> and
            // ExecutePutTask<T>, so the null check only skips null references.
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.DELETE);
            if (t != null)
            {
                restRequest.AddHeader("Content-Type", "application/json; charset=utf-8");
                restRequest.AddJsonBody(t);
            }
            return GetExecuteTask(restClient, restRequest);
        }
        
        //使用Delte,请求数据
        public Task<IRestResponse> ExecuteDeleteTask(string requestData)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.DELETE);
            if (requestData != null)
            {
                // No explicit Content-Type header is added before the string body, matching the
                // other string overloads.
                restRequest.AddJsonBody(requestData);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        //使用Put，不传数据
        public Task<IRestResponse> ExecutePutTask()
        {
            // PUT with nothing attached, following the same client and request setup as every
            // other method.
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.PUT);
            return GetExecuteTask(restClient, restRequest);
        }
        //使用Put，传Url参数
        public Task<IRestResponse> ExecutePutParamTask(params Parameter[] parameters)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.PUT);
            // Each Parameter is attached with its own type unchanged.
            if (parameters != null && parameters.Length > 0)
            {
                foreach (var p in parameters)
                {
                    restRequest.AddParameter(p);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        //使用Put,只带queryParameter参数
        public Task<IRestResponse> ExecutePutQueryParamTask(IDictionary<string, string> dic)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.PUT);
            // A null or empty dictionary leaves the PUT request without a query string.
            if (dic != null && dic.Count > 0)
            {
                foreach (var p in dic)
                {
                    restRequest.AddQueryParameter(p.Key, p.Value);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        //使用Put，请求数据(Json对象)
        public Task<IRestResponse> ExecutePutTask<T>(T t)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.PUT);
            // The Content-Type header and JSON body are both skipped when t is null.
            if (t != null)
            {
                restRequest.AddHeader("Content-Type", "application/json; charset=utf-8");
                restRequest.AddJsonBody(t);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        //使用Put,请求数据
        public Task<IRestResponse> ExecutePutTask(string requestData)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.PUT);
            // Null means no body; an empty string still goes through AddJsonBody.
            if (requestData != null)
            {
                restRequest.AddJsonBody(requestData);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        //使用Patch，不传数据
        public Task<IRestResponse> ExecutePatchTask()
        {
            // PATCH with nothing attached.
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.PATCH);
            return GetExecuteTask(restClient, restRequest);
        }
        //使用Patch，传Url参数
        public Task<IRestResponse> ExecutePatchParamTask(params Parameter[] parameters)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.PATCH);
            // Same parameter handling as the GET, POST, DELETE and PUT Param variants.
            if (parameters != null && parameters.Length > 0)
            {
                foreach (var p in parameters)
                {
                    restRequest.AddParameter(p);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        //使用Patch,只带queryParameter参数
        public Task<IRestResponse> ExecutePatchQueryParamTask(IDictionary<string, string> dic)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.PATCH);
            // Query values are added in dictionary enumeration order.
            if (dic != null && dic.Count > 0)
            {
                foreach (var p in dic)
                {
                    restRequest.AddQueryParameter(p.Key, p.Value);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        //使用Patch，请求数据(Json对象)
        public Task<IRestResponse> ExecutePatchTask<T>(T t)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.PATCH);
            // The header is set only together with a body.
            if (t != null)
            {
                restRequest.AddHeader("Content-Type", "application/json; charset=utf-8");
                restRequest.AddJsonBody(t);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        //使用Patch,请求数据
        public Task<IRestResponse> ExecutePatchTask(string requestData)
        {
            var restClient = CreateRestClient();
            var restRequest = CreateRestRequest(Method.PATCH);
            // A null string leaves the PATCH request without a body.
            if (requestData != null)
            {
                restRequest.AddJsonBody(requestData);
            }
            return GetExecuteTask(restClient, restRequest);
        }
        

        /// <summary>
        /// Builds a new client on each call, so nothing such as cookies or added headers carries
        /// over from one request to the next.
        /// </summary>
        protected RestClient CreateRestClient()
        {
            var restClient = new RestClient(Url);
            // Registers a separate ZentelixJsonSerializer instance for each JSON-style response
            // content type, so responses of these types are deserialized with the same settings
            // used for outgoing bodies.
            restClient.AddHandler("application/json", CreateZentelixJsonSerializer());
            restClient.AddHandler("text/json", CreateZentelixJsonSerializer());
            restClient.AddHandler("text/x-json", CreateZentelixJsonSerializer());
            restClient.AddHandler("text/javascript", CreateZentelixJsonSerializer());
            // The "*+json" pattern covers structured-suffix types, such as a media type ending in
            // "+json", that are not listed above.
            restClient.AddHandler("*+json", CreateZentelixJsonSerializer());
            return restClient;
        }
        protected RestRequest CreateRestRequest(Method method)
        {
            // Uses the constructor overload that takes only the method, which leaves the resource
            // empty so the request goes to the client's base Url.
            return new RestRequest(method) { JsonSerializer = CreateZentelixJsonSerializer() };
        }

        protected ZentelixJsonSerializer CreateZentelixJsonSerializer()
        {
            // Reads the flags on every call, so each client handler and request body serializer
            // gets an instance with the current HasDerivedType and IsCamelCase values.
            return ZentelixJsonSerializer.CreateInstance(HasDerivedType, IsCamelCase);
        }

        private Task<IRestResponse> GetExecuteTask(IRestClient restClient, IRestRequest restRequest)
        {
            // Both arguments are checked before the try block, so a null never reaches the finally
            // block that logs.
            if (restClient == null) { throw new ArgumentNullException("restClient"); }
            if (restRequest == null) { throw new ArgumentNullException("restRequest"); }
            try
            {
                // Returns as soon as the request has been started, without waiting for the
                // response.
                return restClient.ExecuteTaskAsync(restRequest);
            }
            finally
            {
                // The finally block runs once the task has been created, or if starting it throws,
                // so logging never waits for the response; no task is passed on, so the log holds
                // only the request side.
                if (NeedLog)
                {
                    SaveExecuteLog(restClient, restRequest, LogName, LogAllParameters);
                }
            }
        }
        /// <summary>
        /// 生成操作Log
        /// </summary>
        /// <param name="restClient"></param>
        /// <param name="restRequest"></param>
        /// <param name="logName"></param>
        /// <param name="logAllParameters"></param>
        private void SaveExecuteLog(IRestClient restClient, IRestRequest restRequest, string logName, bool logAllParameters, Task<IRestResponse> task = null)
        {
            // These checks throw on the caller's thread before any background work is queued.
            if (restClient == null) { throw new ArgumentNullException("restClient"); }
            if (restRequest == null) { throw new ArgumentNullException("restRequest"); }
            // Formatting and writing happen on a separate task, so the caller is not held up by
            // LogHelper.
            Task.Factory.StartNew(() =>
            {
                // The "G" format writes the enum name, so the entry starts with a line such as
                // "POST" followed by the client's base URL.
                var sbContent = new StringBuilder(restRequest.Method.ToString("G"));
                sbContent.AppendLine();
                sbContent.Append(restClient.BaseUrl);
                if (logAllParameters)
                {
                    var p = restRequest.Parameters;
                    if (p != null && p.Count > 0)
                    {
                        var sbParameter = new StringBuilder();
                        // Skips null entries, unnamed entries and the Accept and Authorization
                        // headers; for a parameter named id with value 5 this adds a new line,
                        // then "name:id value:", a line break and "5".
                        foreach (var parameter in p)
                        {
                            if (parameter == null) { continue; }
                            var pname = parameter.Name;
                            if (string.IsNullOrWhiteSpace(pname)) { continue; }
                            if (ACCEPTSTRING.Equals(pname, StringComparison.OrdinalIgnoreCase)) { continue; }
                            if (AUTHORIZATIONSTRING.Equals(pname, StringComparison.OrdinalIgnoreCase)) { continue; }
                            sbParameter.AppendLine();
                            sbParameter.Append("name:");
                            sbParameter.Append(pname);
                            sbParameter.AppendLine(" value:");
                            sbParameter.Append(parameter.Value);
                        }
                        // The "other parameters:" heading is written only when at least one
                        // parameter passed the filters.
                        if (sbParameter.Length > 0)
                        {
                            sbContent.AppendLine();
                            sbContent.Append("other parameters:");
                            sbContent.Append(sbParameter);
                        }
                    }
                }
                // When a task is supplied, writing is put off until that task completes, so the
                // status code, content type and body can be added to the same entry.
                if (task != null)
                {
                    task.ContinueWith(res =>
                    {
                        var result = res.Result;
                        if (result != null)
                        {
                            sbContent.AppendLine();
                            sbContent.AppendLine();
                            sbContent.AppendLine("response:");
                            sbContent.AppendLine("StatusCode:");
                            sbContent.AppendLine(result.StatusCode.ToString("G"));
                            sbContent.AppendLine("ContentType:");
                            sbContent.AppendLine(result.ContentType);
                            sbContent.AppendLine("Content:");
                            sbContent.Append(result.Content);
                        }
                        else
                        {
                            // A completed task with a null result still produces a log entry,
                            // ending with this marker instead of response details.
                            sbContent.Append("!!Reslut is null.");
                        }
                        LogHelper.OperationLog(logName, sbContent.ToString());
                    });
                }
                else
                {
                    LogHelper.OperationLog(logName, sbContent.ToString());
                }
            });
        }
    }
    /// <summary>
    /// A generic wrapper that pairs an error flag, error code and error text with a typed Result.
    /// </summary>
    public class IssueResponse<T>
    {
        public string ErrInfo { get; set; }
        public bool IsError { get; set; }
        public int ErrCode { get; set; }
        /// <summary>
        /// The typed payload, whose type is chosen by the caller.
        /// </summary>
        public T Result { get; set; }
    }

    public class SimpleJsonRequest
    {
        /// <summary>
        /// A public field rather than a property, filled by callers after construction.
        /// </summary>
        public IDictionary<string, object> Content;
        public SimpleJsonRequest()
        {
            // Starts with an empty dictionary, so Content is not null unless a caller sets it to
            // null.
            Content = new Dictionary<string, object>();
        }
    }
    /// <summary>
    /// Adds no members to ResponseBase.
    /// </summary>
    public class SimpleResponse : ResponseBase { }
    /// <summary>
    /// Rest请求基础响应
    /// </summary>
    public class ResponseBase
    {
        /// <summary>
        /// 0 成功
        /// -1 服务不可用
        /// -100 授权未通过
        /// -200 授权超时/权限不足
        /// -300 找不到页面
        /// -400 操作错误
        /// -500 操作异常
        /// </summary>
        public virtual string Code { get; set; }

        /// <summary>
        /// 错误信息提示
        /// </summary>
        public virtual string ErrMsg { get; set; }

        /// <summary>
        /// 返回的数据，对Code=0，返回正确的Json内容，否则返回字符窜。
        /// </summary>
        public virtual string Data { get; set; }

        /// <summary>
        /// UTC时间（为返回格式统一）
        /// </summary>
        public virtual string Timestamp { get; set; }

        /// <summary>
        /// http响应状态
        /// </summary>
        public virtual string Status { get; set; }

        /// <summary>
        /// 错误文本
        /// </summary>
        public virtual string Error { get; set; }

        //异常信息
        public virtual string Exception { get; set; }

        /// <summary>
        /// 错误详细信息
        /// </summary>
        public virtual string Message { get; set; }
    }
}
