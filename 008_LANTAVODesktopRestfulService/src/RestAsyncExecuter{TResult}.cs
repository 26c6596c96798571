/*
 * Wraps RestSharp so a caller can build one executer per endpoint address and then start typed
 * GET, POST, DELETE, PUT or PATCH requests whose responses deserialize into TResult. Every public
 * method follows the same path. CreateRestClient makes a fresh client bound to Url with the
 * Zentelix response handlers, and CreateRestRequest makes a request with the same serializer plus
 * optional session and callback headers. The method then adds its parameters or body, and
 * GetExecuteTask starts the call. The options fixed in the constructor are the only state the
 * methods share, so one instance can start several requests, and when NeedLog is set each started
 * request is also written to the operation log on a background task.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Common.Extensions;
using LANTAVO.Desktop.Core.Session;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService
{
    /// <summary>
    /// TResult is the type each response body is deserialized into; every public method returns the
    /// RestSharp task without awaiting it, so callers await it and read the status and data
    /// themselves.
    /// </summary>
    public class RestAsyncExecuter<TResult>
    {
        /// <summary>
        /// Fallback log name, used when a caller passes a null or blank name.
        /// </summary>
        const string LOG_NAME = "RestAsyncExecuter";
        string _logName = null;
        /// <summary>
        /// Parameters with this name, compared case-insensitively, are left out of the request log.
        /// </summary>
        const string ACCEPTSTRING = "ACCEPT";

        #region Properties

        private string Url { get; set; }

        /// <summary>
        /// Passed with IsCamelCase to ZentelixJsonSerializer.CreateInstance, so it shapes both
        /// bodies serialized through AddJsonBody and the deserialized responses.
        /// </summary>
        private bool HasDerivedType { get; set; }

        private bool IsCamelCase { get; set; }

        private bool NeedLog { get; set; }

        private string LogName
        {
            get
            {
                return _logName;
            }
            set
            {
                // Maps null, empty or whitespace to LOG_NAME so the logger always gets a usable
                // name; for example, passing "  " stores "RestAsyncExecuter".
                if (string.IsNullOrWhiteSpace(value))
                    value = LOG_NAME;
                this._logName = value;
            }
        }

        /// <summary>
        /// When false, a log entry holds only the method and base address; parameters, headers and
        /// bodies are left out.
        /// </summary>
        private bool LogAllParameters { get; set; }

        /// <summary>
        /// When true, each request carries sid, eid and token headers taken from
        /// UserSession.Current at the moment the request is built.
        /// </summary>
        private bool AutoSetEsCloudV2Header { get; set; }

        /// <summary>
        /// Invoked on every new request after the session headers are added, so it can add headers
        /// or change anything set before it.
        /// </summary>
        private Action<IRestRequest> AddHeaderCallback { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Resolves to the overload with five trailing options, because false cannot convert to
        /// Action&lt;IRestRequest&gt;; the effect is no session headers, no callback and no
        /// logging.
        /// </summary>
        public RestAsyncExecuter(string url) : this(url, false, false, false, LOG_NAME, true) { }

        /// <summary>
        /// For a call such as new RestAsyncExecuter(url, true), C# picks this overload over the one
        /// with optional parameters because it needs no defaults filled in, so the bool means
        /// autoSetEsCloudV2Header and not hasDerivedType.
        /// </summary>
        public RestAsyncExecuter(string url, bool autoSetEsCloudV2Header) : this(url, autoSetEsCloudV2Header, null, false, false, false, LOG_NAME, true) { }

        /// <summary>
        /// Reached when a call passes more than the URL and one bool, or names the options; the
        /// session headers stay off and no callback is set.
        /// </summary>
        public RestAsyncExecuter(string url, bool hasDerivedType = false, bool isCamelCase = false, bool needLog = false, string logName = LOG_NAME, bool logAllParameters = true) : this(url, false, null, hasDerivedType, isCamelCase, needLog, logName, logAllParameters) { }

        /// <summary>
        /// All constructors end here; Url is stored unchecked and is first used when
        /// CreateRestClient builds a client.
        /// </summary>
        public RestAsyncExecuter(string url, bool autoSetEsCloudV2Header, Action<IRestRequest> addHeaderCallback, bool hasDerivedType = false, bool isCamelCase = false, bool needLog = false, string logName = LOG_NAME, bool logAllParameters = true)
        {
            this.Url = url;
            this.AutoSetEsCloudV2Header = autoSetEsCloudV2Header;
            this.AddHeaderCallback = addHeaderCallback;
            this.HasDerivedType = hasDerivedType;
            this.IsCamelCase = isCamelCase;
            this.NeedLog = needLog;
            // Goes through the LogName setter, so a null or blank logName becomes LOG_NAME.
            this.LogName = logName;
            this.LogAllParameters = logAllParameters;
        }

        #endregion

        #region GET 方法

        /// <summary>
        /// Sends only what CreateRestRequest added; since the request has no resource path, the
        /// whole target comes from Url.
        /// </summary>
        public Task<IRestResponse<TResult>> ExecuteGetTask()
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.GET);

            return GetExecuteTask(restClient, restRequest);
        }

        /// <summary>
        /// Each Parameter keeps its own ParameterType, so one call can mix query, header or other
        /// kinds; a null or empty array sends the bare request.
        /// </summary>
        public Task<IRestResponse<TResult>> ExecuteGetParamTask(params Parameter[] parameters)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.GET);
            if (parameters != null && parameters.Length > 0)
            {
                foreach (var parameter in parameters)
                {
                    restRequest.AddParameter(parameter);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        /// <summary>
        /// Every pair becomes a query-string parameter; a null or empty dictionary is treated the
        /// same as no parameters.
        /// </summary>
        public Task<IRestResponse<TResult>> ExecuteGetQueryParamTask(IDictionary<string, string> dic)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.GET);
            if (dic != null && dic.Count > 0)
            {
                foreach (var item in dic)
                {
                    restRequest.AddQueryParameter(item.Key, item.Value);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        /// <summary>
        /// The session and callback headers from CreateRestRequest are already on the request, so
        /// these headers follow them in dictionary order, and the query pairs come after that.
        /// </summary>
        public Task<IRestResponse<TResult>> ExecuteGetHeaderQueryParamTask(IDictionary<string, string> headerDic, IDictionary<string, string> dic)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.GET);
            if (headerDic != null && headerDic.Count > 0)
            {
                foreach (var item in headerDic)
                {
                    restRequest.AddHeader(item.Key, item.Value);
                }
            }
            if (dic != null && dic.Count > 0)
            {
                foreach (var item in dic)
                {
                    restRequest.AddQueryParameter(item.Key, item.Value);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        /// <summary>
        /// A non-null t is serialized through the request's JsonSerializer set in
        /// CreateRestRequest, so HasDerivedType and IsCamelCase apply; a null t sends no body and
        /// no explicit Content-Type header.
        /// </summary>
        public Task<IRestResponse<TResult>> ExecuteGetTask<T>(T t)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.GET);
            if (t != null)
            {
                restRequest.AddHeader("Content-Type", "application/json; charset=utf-8");
                restRequest.AddJsonBody(t);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        /// <summary>
        /// The string is handed to AddJsonBody like any object, so the request's JSON serializer
        /// decides how it is encoded; ExecutePostStringTask is the way to send text unchanged.
        /// </summary>
        public Task<IRestResponse<TResult>> ExecuteGetTask(string requestData)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.GET);
            if (requestData != null)
            {
                restRequest.AddJsonBody(requestData);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        #endregion

        #region POST 方法

        public Task<IRestResponse<TResult>> ExecutePostTask()
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.POST);

            return GetExecuteTask(restClient, restRequest);
        }

        /// <summary>
        /// For POST, plain GetOrPost parameters travel in the form body instead of the query
        /// string, unlike the same call on the GET overload.
        /// </summary>
        public Task<IRestResponse<TResult>> ExecutePostParamTask(params Parameter[] parameters)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.POST);
            if (parameters != null && parameters.Length > 0)
            {
                foreach (var parameter in parameters)
                {
                    restRequest.AddParameter(parameter);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        /// <summary>
        /// Same order as the GET variant, headers first and then query-string pairs; this POST
        /// carries no body.
        /// </summary>
        public Task<IRestResponse<TResult>> ExecutePostHeaderQueryParamTask(IDictionary<string, string> headerDic, IDictionary<string, string> dic)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.POST);
            if (headerDic != null && headerDic.Count > 0)
            {
                foreach (var item in headerDic)
                {
                    restRequest.AddHeader(item.Key, item.Value);
                }
            }
            if (dic != null && dic.Count > 0)
            {
                foreach (var item in dic)
                {
                    restRequest.AddQueryParameter(item.Key, item.Value);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        /// <summary>
        /// Values travel in the query string even though this is a POST, so the body stays empty.
        /// </summary>
        public Task<IRestResponse<TResult>> ExecutePostQueryParamTask(IDictionary<string, string> dic)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.POST);
            if (dic != null && dic.Count > 0)
            {
                foreach (var item in dic)
                {
                    restRequest.AddQueryParameter(item.Key, item.Value);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        /// <summary>
        /// 服务端使用[FromBody]和[FromBody JObject](推荐)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <returns></returns>
        public Task<IRestResponse<TResult>> ExecutePostTask<T>(T t)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.POST);
            // Same body handling as ExecuteGetTask<T>: Zentelix serializer, explicit JSON
            // Content-Type, and nothing added when t is null.
            if (t != null)
            {
                restRequest.AddHeader("Content-Type", "application/json; charset=utf-8");
                restRequest.AddJsonBody(t);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        /// <summary>
        /// 服务端使用[FromBody string args]、[FromBody String args]和[FromBody Object]
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <returns></returns>
        public Task<IRestResponse<TResult>> ExecutePostJsonHeaderTask<T>(IDictionary<string, string> headerDic, T t)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.POST);
            if (headerDic != null && headerDic.Count > 0)
            {
                foreach (var item in headerDic)
                {
                    restRequest.AddHeader(item.Key, item.Value);
                }
            }
            // Sets the content type on the request's serializer; the body added below is built by
            // JsonHelper and does not pass through that serializer.
            restRequest.JsonSerializer.ContentType = "application/json; charset=utf-8";
            if (t != null)
            {
                // The body is serialized by JsonHelper, not by the Zentelix serializer.
                // HasDerivedType and IsCamelCase therefore do not shape it. With RequestBody,
                // RestSharp takes the parameter name as the content type.
                restRequest.AddParameter("application/json; charset=utf-8", LANTAVO.Common.JsonHelper.SerializeObject(t), ParameterType.RequestBody);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        /// <summary>
        /// 服务端使用[FromBody string args]、[FromBody String args]和[FromBody Object]
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <returns></returns>
        public Task<IRestResponse<TResult>> ExecutePostJsonTask<T>(T t)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.POST);
            restRequest.JsonSerializer.ContentType = "application/json; charset=utf-8";
            if (t != null)
            {
                // Same body handling as ExecutePostJsonHeaderTask but with the extra true argument
                // to JsonHelper.SerializeObject and no caller headers.
                restRequest.AddParameter("application/json; charset=utf-8", LANTAVO.Common.JsonHelper.SerializeObject(t,true), ParameterType.RequestBody);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        public Task<IRestResponse<TResult>> ExecutePostFormTask<T>(T t)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.POST);
            restRequest.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            if (t != null)
            {
                // Each name-value pair that SimpleGetFieldAndValues returns becomes one form field
                // under the x-www-form-urlencoded Content-Type set above; a null t sends only that
                // header.
                var kvs = t.SimpleGetFieldAndValues();
                foreach (var item in kvs)
                {
                    restRequest.AddParameter(item.Key, item.Value);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        /// <summary>
        /// Like ExecutePostFormTask, but the dictionary entries are the form fields directly, so
        /// keys are sent with their exact spelling.
        /// </summary>
        public Task<IRestResponse<TResult>> ExecutePostFormDicTask<T>(T t) where T : IDictionary<string, object>
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.POST);
            restRequest.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            if (t != null)
            {
                foreach (var item in t)
                {
                    restRequest.AddParameter(item.Key, item.Value);
                }
                
            }
            return GetExecuteTask(restClient, restRequest);
        }

        /// <summary>
        /// 服务端使用[FromBody string args]、[FromBody String args]和[FromBody Object]
        /// </summary>
        /// <param name="requestData"></param>
        /// <returns></returns>
        public Task<IRestResponse<TResult>> ExecutePostTask(string requestData)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.POST);
            if (requestData != null)
            {
                restRequest.AddJsonBody(requestData);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        /// <summary>
        /// 服务端使用[FromBody string args]、[FromBody String args]和[FromBody Object]
        /// </summary>
        /// <param name="requestData"></param>
        /// <returns></returns>
        public Task<IRestResponse<TResult>> ExecutePostStringTask(string requestData)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.POST);
            if (requestData != null)
            {
                // The string is the body as given, and with RequestBody the parameter name becomes
                // the content type, so it goes out as UTF-8 plain text with no JSON encoding.
                restRequest.AddParameter("text/plain; charset=utf-8", requestData, ParameterType.RequestBody);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        #endregion

        #region DELETE 方法

        public Task<IRestResponse<TResult>> ExecuteDeleteTask()
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.DELETE);

            return GetExecuteTask(restClient, restRequest);
        }

        public Task<IRestResponse<TResult>> ExecuteDeleteParamTask(params Parameter[] parameters)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.DELETE);
            if (parameters != null && parameters.Length > 0)
            {
                foreach (var parameter in parameters)
                {
                    restRequest.AddParameter(parameter);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        public Task<IRestResponse<TResult>> ExecuteDeleteQueryParamTask(IDictionary<string, string> dic)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.DELETE);
            if (dic != null && dic.Count > 0)
            {
                foreach (var item in dic)
                {
                    restRequest.AddQueryParameter(item.Key, item.Value);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        /// <summary>
        /// Unlike the other generic body methods, T must be a reference type here; the body
        /// handling is otherwise the same as ExecuteGetTask&lt;T&gt;.
        /// </summary>
        public Task<IRestResponse<TResult>> ExecuteDeleteTask<T>(T t) where T : class
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.DELETE);
            if (t != null)
            {
                restRequest.AddHeader("Content-Type", "application/json; charset=utf-8");
                restRequest.AddJsonBody(t);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        public Task<IRestResponse<TResult>> ExecuteDeleteTask(String requestData)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.DELETE);
            if (requestData != null)
            {
                restRequest.AddJsonBody(requestData);
            }
            return GetExecuteTask(restClient, restRequest);
        }
        #endregion

        #region PUT 方法

        public Task<IRestResponse<TResult>> ExecutePutTask()
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.PUT);

            return GetExecuteTask(restClient, restRequest);
        }

        public Task<IRestResponse<TResult>> ExecutePutParamTask(params Parameter[] parameters)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.PUT);
            if (parameters != null && parameters.Length > 0)
            {
                foreach (var parameter in parameters)
                {
                    restRequest.AddParameter(parameter);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        public Task<IRestResponse<TResult>> ExecutePutQueryParamTask(IDictionary<string, string> dic)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.PUT);
            if (dic != null && dic.Count > 0)
            {
                foreach (var item in dic)
                {
                    restRequest.AddQueryParameter(item.Key, item.Value);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        public Task<IRestResponse<TResult>> ExecutePutTask<T>(T t)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.PUT);
            if (t != null)
            {
                restRequest.AddHeader("Content-Type", "application/json; charset=utf-8");
                restRequest.AddJsonBody(t);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        /// <summary>
        /// Caller headers are added first; after them a non-null t gets the JSON Content-Type and a
        /// body serialized through the request's Zentelix serializer.
        /// </summary>
        public Task<IRestResponse<TResult>> ExecutePutHeaderTask<T>(IDictionary<string, string> headerDic, T t)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.PUT);
            if (headerDic != null && headerDic.Count > 0)
            {
                foreach (var item in headerDic)
                {
                    restRequest.AddHeader(item.Key, item.Value);
                }
            }

            if (t != null)
            {
                restRequest.AddHeader("Content-Type", "application/json; charset=utf-8");
                restRequest.AddJsonBody(t);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        public Task<IRestResponse<TResult>> ExecutePutTask(string requestData)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.PUT);
            if (requestData != null)
            {
                restRequest.AddJsonBody(requestData);
            }
            return GetExecuteTask(restClient, restRequest);
        }
        #endregion

        #region PATCH 方法

        /// <summary>
        /// The PATCH overloads mirror the PUT ones step for step, differing only in the Method
        /// passed to CreateRestRequest.
        /// </summary>
        public Task<IRestResponse<TResult>> ExecutePatchTask()
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.PATCH);

            return GetExecuteTask(restClient, restRequest);
        }

        public Task<IRestResponse<TResult>> ExecutePatchParamTask(params Parameter[] parameters)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.PATCH);
            if (parameters != null && parameters.Length > 0)
            {
                foreach (var parameter in parameters)
                {
                    restRequest.AddParameter(parameter);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        public Task<IRestResponse<TResult>> ExecutePatchQueryParamTask(IDictionary<string, string> dic)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.PATCH);
            if (dic != null && dic.Count > 0)
            {
                foreach (var item in dic)
                {
                    restRequest.AddQueryParameter(item.Key, item.Value);
                }
            }
            return GetExecuteTask(restClient, restRequest);
        }

        public Task<IRestResponse<TResult>> ExecutePatchTask<T>(T t)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.PATCH);
            if (t != null)
            {
                restRequest.AddHeader("Content-Type", "application/json; charset=utf-8");
                restRequest.AddJsonBody(t);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        public Task<IRestResponse<TResult>> ExecutePatchTask(string requestData)
        {
            var restClient = this.CreateRestClient();
            var restRequest = this.CreateRestRequest(Method.PATCH);
            if (requestData != null)
            {
                restRequest.AddJsonBody(requestData);
            }
            return GetExecuteTask(restClient, restRequest);
        }

        #endregion

        #region protected 方法

        /// <summary>
        /// A new client per call, with the Zentelix serializer registered for every JSON-like
        /// response type. Responses are then read with the same HasDerivedType and IsCamelCase
        /// settings as request bodies.
        /// </summary>
        protected RestClient CreateRestClient()
        {
            // A new client is made for each call, so no client state carries over between requests
            // started by this instance.
            var restClient = new RestClient(Url);
            restClient.AddHandler("application/json", this.CreateZentelixJsonSerializer());
            restClient.AddHandler("text/json", this.CreateZentelixJsonSerializer());
            restClient.AddHandler("text/x-json", this.CreateZentelixJsonSerializer());
            restClient.AddHandler("text/javascript", this.CreateZentelixJsonSerializer());
            // "*+json" covers suffixed media types such as application/problem+json.
            restClient.AddHandler("*+json", this.CreateZentelixJsonSerializer());

            return restClient;
        }

        protected RestRequest CreateRestRequest(Method method)
        {
            // No resource path is given, so the request targets the client's base Url itself.
            var restRequest = new RestRequest(method);
            // Set before any body is added, because the AddJsonBody calls in the public methods
            // serialize through this property.
            restRequest.JsonSerializer = this.CreateZentelixJsonSerializer();
            if (this.AutoSetEsCloudV2Header)
            {
                // Read each time a request is built, so a session change between calls shows up in
                // the next request; Sid and Eid go out in their ToString form.
                var session = UserSession.Current;
                restRequest.AddHeader("sid", session.Sid.ToString());
                restRequest.AddHeader("eid", session.Eid.ToString());
                restRequest.AddHeader("token", session.Token);
            }
            // Runs last, so it sees the serializer and session headers and can add to or replace
            // what was set above.
            if (this.AddHeaderCallback != null)
                this.AddHeaderCallback(restRequest);

            return restRequest;
        }

        protected LANTAVO.Desktop.Core.Serializer.ZentelixJsonSerializer CreateZentelixJsonSerializer()
        {
            // A fresh instance on each call, carrying the two flags fixed in the constructor.
            return LANTAVO.Desktop.Core.Serializer.ZentelixJsonSerializer.CreateInstance(this.HasDerivedType, this.IsCamelCase);
        }

        private Task<IRestResponse<TResult>> GetExecuteTask(IRestClient restClient, IRestRequest restRequest)
        {
            if (restClient == null)
                throw new ArgumentNullException("restClient");
            if (restRequest == null)
                throw new ArgumentNullException("restRequest");

            try
            {
                // ExecuteTaskAsync starts the request and returns its task without waiting, so the
                // finally block runs as soon as the request is under way, before any response
                // arrives.
                return restClient.ExecuteTaskAsync<TResult>(restRequest);
            }
            finally
            {
                if (this.NeedLog)
                    this.SaveExecuteLog(restClient, restRequest, this.LogName, this.LogAllParameters, null);
            }
        }

        /// <summary>
        /// The comparison ignores case, so token, TOKEN and authorization are all masked, while the
        /// sid and eid session headers are logged as they are.
        /// </summary>
        private static bool IsSecretParameter(string name)
        {
            return "token".Equals(name, StringComparison.OrdinalIgnoreCase)
                || "Authorization".Equals(name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks its arguments on the caller's thread, then builds and writes the entry inside a
        /// task from Task.Factory.StartNew so the caller returns without waiting for the log.
        /// </summary>
        private void SaveExecuteLog(IRestClient restClient, IRestRequest restRequest,
            string logName, bool logAllParameters,
            Task<IRestResponse<TResult>> task = null)
        {
            if (restClient == null)
                throw new ArgumentNullException("restClient");
            if (restRequest == null)
                throw new ArgumentNullException("restRequest");

            Task.Factory.StartNew(() =>
            {
                // An entry starts with the method name, such as "POST", followed by the client's
                // base address on the next line.
                StringBuilder sbContent = new StringBuilder(restRequest.Method.ToString("G"));
                sbContent.AppendLine();
                sbContent.Append(restClient.BaseUrl);
                if (logAllParameters)
                {
                    var paramList = restRequest.Parameters;
                    var tempItems = paramList;
                    if (paramList != null && tempItems.Count > 0)
                    {
                        StringBuilder sbParams = new StringBuilder();
                        foreach (var item in tempItems)
                        {
                            // Parameters without a name and any named Accept are skipped; a body
                            // added through AddParameter with RequestBody is named by its content
                            // type, so it passes this check and its content is logged.
                            if (item != null && !string.IsNullOrWhiteSpace(item.Name)
                                && !ACCEPTSTRING.Equals(item.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                sbParams.AppendLine();
                                sbParams.Append("name:");
                                sbParams.Append(item.Name);
                                sbParams.AppendLine(" value:");
                                // Each kept parameter adds a line "name:token value:" followed by
                                // its value on the next line; for token or Authorization the value
                                // is written as "******".
                                sbParams.Append(IsSecretParameter(item.Name) ? "******" : item.Value);
                            }
                        }
                        // The "other parameters:" heading is written only if at least one
                        // parameter passed the filter.
                        if (sbParams.Length > 0)
                        {
                            sbContent.AppendLine();
                            sbContent.Append("other parameters:");
                            sbContent.Append(sbParams);
                        }
                    }
                }

                // With a task, an already finished one is logged with a completion note, and a
                // pending one is logged from a continuation that appends the status code, content
                // type and content once the response arrives.
                if (task != null)
                {
                    if (task.IsCompleted)
                    {
                        sbContent.AppendLine("is completed.");

                        LogHelper.OperationLog(logName, sbContent.ToString());
                    }
                    else
                    {
                        task.ContinueWith(res =>
                        {
                            var reslut = res.Result;
                            if (reslut != null)
                            {
                                sbContent.AppendLine();
                                sbContent.AppendLine();
                                sbContent.AppendLine("response:");
                                sbContent.AppendLine("StatusCode:");
                                sbContent.AppendLine(reslut.StatusCode.ToString("G"));
                                sbContent.AppendLine("ContentType:");
                                sbContent.AppendLine(reslut.ContentType);
                                sbContent.AppendLine("Content:");
                                sbContent.Append(reslut.Content);
                            }
                            else
                            {
                                sbContent.Append("!!Reslut is null.");
                            }

                            LogHelper.OperationLog(logName, sbContent.ToString());
                        });
                    }
                }
                else
                {
                    // The branch taken for calls from GetExecuteTask, which passes null for the
                    // task, so the entry holds the request part only.
                    LogHelper.OperationLog(logName, sbContent.ToString());
                }
            });
        }

        private void SaveExecuteLogCore()
        {
        }
        #endregion
    }
}
