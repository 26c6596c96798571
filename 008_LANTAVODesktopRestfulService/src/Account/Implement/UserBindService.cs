/*
 * Wraps the user service's account binding and registration endpoints. Each method builds a URL
 * from ApplicationParameter.UserServiceSApi plus a fixed path, creates a RestAsyncExecuter typed
 * to the expected response, and returns its pending task without awaiting it. Most register
 * methods first change the caller's request in place: they fill Language from the current
 * ApplicationContext and replace the password with an encoded value. Bind and check methods send
 * the request as given. Each endpoint uses either the JSON or the form executer method, and
 * RebindUser instead posts a dictionary built from two strings.
 */
using RestSharp;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Account.Model;
using SCP.Encryption;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Account.Implement
{
    /// <summary>
    /// The User binding Service.
    /// </summary>
    public class UserBindService : IUserBindService
    {
        /// <summary>
        /// this method is used to  check user info input contect
        /// </summary>
        /// <param name="userInfoInputCheckRequest"></param>
        /// <returns></returns>
        public Task<IRestResponse<UserInfoInputCheckResponse>> CheckUserInfoInput(UserInfoInputCheckRequest userInfoInputCheckRequest)
        {
            // A new executer is built on each call, so methods share no connection or state. The
            // returned task goes straight to the caller, who must await it to see the response or
            // any failure.
            var apiExecuter = new RestAsyncExecuter<UserInfoInputCheckResponse>(LANTAVO.Common.ApplicationParameter.UserServiceSApi + "/userbind/CheckUserInfoInput");

            return apiExecuter.ExecutePostJsonTask<UserInfoInputCheckRequest>(userInfoInputCheckRequest);


        }
        /// <summary>
        /// Binds the ERP user.
        /// </summary>
        /// <param name="erpUserBindRequest">The ERP user bind request.</param>
        /// <returns>System.Threading.Tasks.Task&lt;RestSharp.IRestResponse&lt;SCP.Desktop.RestfulService.UserBindResponse&gt;&gt;.</returns>
        public Task<IRestResponse<UserBindResponse>> BindERPUser(ERPUserBindRequest erpUserBindRequest)
        {
            var apiExecuter = new RestAsyncExecuter<UserBindResponse>(LANTAVO.Common.ApplicationParameter.UserServiceSApi + "/ERPUser/userbind");

            return apiExecuter.ExecutePostFormTask<ERPUserBindRequest>(erpUserBindRequest);
        }

        /// <summary>
        /// Registers the ERP user.
        /// </summary>
        /// <param name="erpUserRegisterRequest">The ERP user register request.</param>
        /// <returns>System.Threading.Tasks.Task&lt;RestSharp.IRestResponse&lt;SCP.Desktop.RestfulService.UserBindResponse&gt;&gt;.</returns>
        public Task<IRestResponse<UserBindResponse>> RegisterByERPUser(ERPUserRegisterRequest erpUserRegisterRequest)
        {
            // The query carries encrypt=true, and the body's password fields are AES-encrypted
            // below.
            var apiExecuter = new RestAsyncExecuter<UserBindResponse>(LANTAVO.Common.ApplicationParameter.UserServiceSApi + "/ERPUser/userregiste?encrypt=true");
            // Language comes from the shared ApplicationContext, so it reflects the setting at
            // call time and overwrites anything the caller put in the request.
            erpUserRegisterRequest.Language = LANTAVO.Desktop.Core.ApplicationContext.Current.Language;
            // PasswordNew must be computed before Password is overwritten on the next line,
            // because both derive from the plain-text Password. Swapping the two lines would
            // encode the already-encrypted value. Trim removes surrounding whitespace first, and a
            // null Password throws NullReferenceException here.
            erpUserRegisterRequest.PasswordNew = AESHelper.Encryption_AES(LANTAVO.Common.Base64Helper.EncodeBase64(erpUserRegisterRequest.Password.Trim()));
            // Password becomes AES over the MD5 hash of the trimmed text. The server receives two
            // encodings of one secret: Base64-then-AES in PasswordNew and MD5-then-AES here. After
            // the call, the caller's object no longer holds the plain text.
            erpUserRegisterRequest.Password = AESHelper.Encryption_AES(LANTAVO.Common.MD5Helper.GetMD5HashFromString(erpUserRegisterRequest.Password.Trim()));
            return apiExecuter.ExecutePostFormTask<ERPUserRegisterRequest>(erpUserRegisterRequest);
        }

        /// <summary>
        /// Binds the Wechat user.
        /// </summary>
        /// <param name="wechatUserBindRequest">The Wechat user bind request.</param>
        /// <returns>System.Threading.Tasks.Task&lt;RestSharp.IRestResponse&lt;SCP.Desktop.RestfulService.UserBindResponse&gt;&gt;.</returns>
        public Task<IRestResponse<UserBindResponse>> BindWechatUser(WechatUserBindRequest wechatUserBindRequest)
        {
            // Like BindERPUser, the request is form-posted unchanged, with no Language or password
            // handling.
            var apiExecuter = new RestAsyncExecuter<UserBindResponse>(LANTAVO.Common.ApplicationParameter.UserServiceSApi + "/WechatUser/userbind");

            return apiExecuter.ExecutePostFormTask<WechatUserBindRequest>(wechatUserBindRequest);
        }
        /// <summary>
        /// Rebinds the user with the given service code.
        /// </summary>
        /// <param name="userId">The user Id.</param>
        /// <param name="serviceCode">serviceCode</param>
        /// <returns>System.Threading.Tasks.Task&lt;RestSharp.IRestResponse&lt;SCP.Desktop.RestfulService.UserBindResponse&gt;&gt;.</returns>
        public Task<IRestResponse<UserBindResponse>> RebindUser(string userId, string serviceCode)
        {
            string url = LANTAVO.Common.ApplicationParameter.UserServiceSApi + "/userbind/RebindUser";
            
            // UserloginRequest serves only as a key/value builder here. Its DictionaryUtil is what
            // gets posted, so the server sees the keys serviceCode and userId exactly as spelled.
            UserloginRequest userloginRequest = new UserloginRequest();
            userloginRequest.Add("serviceCode", serviceCode);

            userloginRequest.Add("userId", userId);
            var apiExecuter = new RestAsyncExecuter<UserBindResponse>(url);
            return apiExecuter.ExecutePostFormDicTask<System.Collections.Generic.Dictionary<string, object>>(userloginRequest.DictionaryUtil);
        }
        /// <summary>
        /// Registers  User.
        /// </summary>
        /// <param name="wechatUserRegisterRequest">The Wechat user register request.</param>
        /// <returns>System.Threading.Tasks.Task&lt;RestSharp.IRestResponse&lt;SCP.Desktop.RestfulService.UserBindResponse&gt;&gt;.</returns>
        public Task<IRestResponse<UserBindResponse>> RegisterByWechatUser(WechatUserRegisterRequest wechatUserRegisterRequest)
        {
            // This uses the same password treatment and ordering as RegisterByERPUser, but
            // Language is not set, so whatever the caller supplied is sent.
            var apiExecuter = new RestAsyncExecuter<UserBindResponse>(LANTAVO.Common.ApplicationParameter.UserServiceSApi + "/WechatUser/userregiste?encrypt=true");

            wechatUserRegisterRequest.PasswordNew = AESHelper.Encryption_AES(LANTAVO.Common.Base64Helper.EncodeBase64(wechatUserRegisterRequest.Password.Trim()));
            wechatUserRegisterRequest.Password = AESHelper.Encryption_AES(LANTAVO.Common.MD5Helper.GetMD5HashFromString(wechatUserRegisterRequest.Password.Trim()));
            return apiExecuter.ExecutePostFormTask<WechatUserRegisterRequest>(wechatUserRegisterRequest);
        }
        /// <summary>
        /// Bind ES云 user.
        /// </summary>
        /// <param name="esCloudUserRegisterRequest">The ES云 user Request.</param>
        /// <returns>System.Threading.Tasks.Task&lt;RestSharp.IRestResponse&lt;SCP.Desktop.RestfulService.UserBindResponse&gt;&gt;.</returns>
        public Task<IRestResponse<UserBindResponse>> RegisterByEsCloudUser(EsCloudUserRegisterRequest esCloudUserRegisterRequest)
        {
            var apiExecuter = new RestAsyncExecuter<UserBindResponse>(LANTAVO.Common.ApplicationParameter.UserServiceSApi + "/EsCloudUser/userbind?encrypt=true");
            esCloudUserRegisterRequest.Language = LANTAVO.Desktop.Core.ApplicationContext.Current.Language;
            // Unlike the ERP and Wechat paths, the password is not trimmed here, so surrounding
            // spaces become part of both encodings. The request is posted as JSON to the
            // EsCloudUser/userbind path.
            esCloudUserRegisterRequest.PasswordNew = AESHelper.Encryption_AES(LANTAVO.Common.Base64Helper.EncodeBase64(esCloudUserRegisterRequest.Password));
            esCloudUserRegisterRequest.Password =AESHelper. Encryption_AES(LANTAVO.Common.MD5Helper.GetMD5HashFromString(esCloudUserRegisterRequest.Password));
            return apiExecuter.ExecutePostJsonTask(esCloudUserRegisterRequest);
        }

        /// <summary>
        /// Registers the EService user.
        /// </summary>
        /// <param name="eServiceUserRegisterRequest">The EService user register request.</param>
        /// <returns>System.Threading.Tasks.Task&lt;RestSharp.IRestResponse&lt;SCP.Desktop.RestfulService.UserBindResponse&gt;&gt;.</returns>
        public Task<IRestResponse<UserBindResponse>> RegisterByEServiceUser(EServiceUserRegisterRequest eServiceUserRegisterRequest)
        {
            var apiExecuter = new RestAsyncExecuter<UserBindResponse>(LANTAVO.Common.ApplicationParameter.UserServiceSApi + "/EServiceUser/userregiste");
            eServiceUserRegisterRequest.Language = LANTAVO.Desktop.Core.ApplicationContext.Current.Language;
            // This overload sends the password Base64-encoded only, with no AES step and no
            // encrypt flag in the URL.
            eServiceUserRegisterRequest.Password = LANTAVO.Common.Base64Helper.EncodeBase64(eServiceUserRegisterRequest.Password);
            return apiExecuter.ExecutePostJsonTask(eServiceUserRegisterRequest);
        }
        /// <summary>
        /// Registers the EService user.
        /// </summary>
        /// <param name="eServiceUserRegisterRequest">The EService user register request.</param>
        /// <param name="isLoginRegister">Whether the registration happens at login.</param>
        /// <returns>System.Threading.Tasks.Task&lt;RestSharp.IRestResponse&lt;SCP.Desktop.RestfulService.UserBindResponse&gt;&gt;.</returns>
        public Task<IRestResponse<UserBindResponse>> RegisterByEServiceUser(EServiceUserRegisterRequest eServiceUserRegisterRequest, string isLoginRegister)
        {

            // The URL is assembled piece by piece. isLoginRegister is appended as is, without URL
            // encoding, and a null value appends nothing, leaving the parameter empty.
            System.Text.StringBuilder strBilder = new System.Text.StringBuilder();
            strBilder.Append(LANTAVO.Common.ApplicationParameter.UserServiceSApi);
            strBilder.Append("/EServiceUser/userregiste/new");
            strBilder.Append("?isLoginRegister=");
            strBilder.Append(isLoginRegister);
            strBilder.Append("&encrypt=");
            // Appending a bool writes its ToString form, so the query ends with encrypt=True,
            // capitalised unlike the literal encrypt=true in the other methods.
            strBilder.Append(true);
            var apiExecuter = new RestAsyncExecuter<UserBindResponse>(strBilder.ToString());
            // LicenseStr captures GUINumber before that field is overwritten below. An empty or
            // null value passes through unchanged to Encryption_AES.
            var LicenseStr = string.Empty == eServiceUserRegisterRequest.GUINumber ? "" : eServiceUserRegisterRequest.GUINumber;

            eServiceUserRegisterRequest.Language = LANTAVO.Desktop.Core.ApplicationContext.Current.Language;
            eServiceUserRegisterRequest.GUINumber = AESHelper.Encryption_AES(LicenseStr);
            // Here the password is Base64-encoded and then AES-encrypted, with no MD5 variant and
            // no PasswordNew field.
            eServiceUserRegisterRequest.Password = AESHelper.Encryption_AES(LANTAVO.Common.Base64Helper.EncodeBase64(eServiceUserRegisterRequest.Password));
            return apiExecuter.ExecutePostJsonTask(eServiceUserRegisterRequest);
        }

        /// <summary>
        /// Binds the EService user.
        /// </summary>
        /// <param name="eServiceUserBindRequest">The EService user bind request.</param>
        /// <returns>System.Threading.Tasks.Task&lt;RestSharp.IRestResponse&lt;SCP.Desktop.RestfulService.UserBindResponse&gt;&gt;.</returns>
        public Task<IRestResponse<UserBindResponse>> BindEServiceUser(EServiceUserBindRequest eServiceUserBindRequest)
        {
            // Binds are sent unchanged as JSON, with no password or Language processing on this
            // path.
            var apiExecuter = new RestAsyncExecuter<UserBindResponse>(LANTAVO.Common.ApplicationParameter.UserServiceSApi + "/EServiceUser/userbind");

            return apiExecuter.ExecutePostJsonTask<EServiceUserBindRequest>(eServiceUserBindRequest);
        }
    }
}
