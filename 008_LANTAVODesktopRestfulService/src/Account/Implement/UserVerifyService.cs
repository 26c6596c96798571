/*
 * Implements the verification-code calls by building a URL for each call and handing the request
 * to a new RestAsyncExecuter. The task is returned without awaiting it. Most URLs start from
 * ApplicationParameter.UserServiceSApi, while the image-captcha pair starts from
 * ApplicationParameter.AuthServiceApi. The current UI language is read from
 * ApplicationContext.Current at each call and appended along with the scene. No state is kept
 * between calls.
 */
using System.Threading.Tasks;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Core;

namespace LANTAVO.Desktop.RestfulService.Account.Implement
{
    public class UserVerifyService : IUserVerifyService
    {
        /// <summary>
        /// With Language "en" and scene "S", the URL ends in
        /// /SendPhoneVerifyCode?lang=en&amp;scene=S.
        /// </summary>
        public Task<IRestResponse<VerifyMessageSendedResponse>> SendPhoneVerifyCode(string phoneNumber, string scene)
        {
            var restAsyncExecuter = new RestAsyncExecuter<VerifyMessageSendedResponse>(ApplicationParameter.UserServiceSApi
                + "/SendPhoneVerifyCode?lang=" + ApplicationContext.Current.Language + "&scene=" + scene);

            // The number is sent as a plain string body. The mail variant below does the same with
            // the address.
            return restAsyncExecuter.ExecutePostStringTask(phoneNumber);
        }

        public Task<IRestResponse<VerifyMessageSendedResponse>> SendMailVerifyCode(string mailReceiver, string scene)
        {
            var restAsyncExecuter = new RestAsyncExecuter<VerifyMessageSendedResponse>(ApplicationParameter.UserServiceSApi
                + "/api/userverify/mail?lang=" + ApplicationContext.Current.Language + "&scene=" + scene);

            return restAsyncExecuter.ExecutePostStringTask(mailReceiver);
        }

        /// <summary>
        /// verifyMessageRequest must not be null, because its VerifyMode is read before anything
        /// else.
        /// </summary>
        public Task<IRestResponse<VerifyMessageSendedResponse>> SendVerifyCode(VerifyMessageRequest verifyMessageRequest, string scene)
        {
            string url;
            // The comparison is exact and case-sensitive. Only "p" selects /SendVerifyCode; "P",
            // null or any other value falls through to /api/userverify/send.
            if (verifyMessageRequest.VerifyMode == "p")
            {
                url = ApplicationParameter.UserServiceSApi
                   + "/SendVerifyCode?lang=" + ApplicationContext.Current.Language + "&scene=" + scene;
            }
            else
            {
                url = ApplicationParameter.UserServiceSApi
                   + "/api/userverify/send?lang=" + ApplicationContext.Current.Language + "&scene=" + scene;
            }

            var restAsyncExecuter = new RestAsyncExecuter<VerifyMessageSendedResponse>(url);
            // The request is serialized as JSON whichever path was chosen.
            return restAsyncExecuter.ExecutePostJsonTask(verifyMessageRequest);
        }


        /// <summary>
        /// Neither lang nor scene is added here; the phone number is the only query value.
        /// </summary>
        public Task<IRestResponse<VerifyMessageSendedResponse>> CheckActiveAccountByCellPhoneForCN(string phoneNumber)
        {
            var restAsyncExecuter = new RestAsyncExecuter<VerifyMessageSendedResponse>(ApplicationParameter.UserServiceSApi
                + "/api/userverify/checkactiveaccountforcn?phoneNumber=" + phoneNumber);
            // This is a POST with no body, because everything travels in the query string.
            return restAsyncExecuter.ExecutePostParamTask();
        }


        public Task<IRestResponse<VerifyMessageSendedResponse>> SendVerifyCodeForCN(VerifyMessageRequest verifyMessageRequest, string scene)
        {
            var restAsyncExecuter = new RestAsyncExecuter<VerifyMessageSendedResponse>(ApplicationParameter.UserServiceSApi
               + "/api/userverify/sendmailforcn?lang=" + ApplicationContext.Current.Language + "&scene=" + scene);

            return restAsyncExecuter.ExecutePostJsonTask(verifyMessageRequest);
        }

        public Task<IRestResponse<VerifyMessageSendedResponse>> SendVerifyCodeByMail(VerifyMessageRequest verifyMessageRequest, string scene)
        {
            var restAsyncExecuter = new RestAsyncExecuter<VerifyMessageSendedResponse>(ApplicationParameter.UserServiceSApi
               + "/api/userverify/sendmail?lang=" + ApplicationContext.Current.Language + "&scene=" + scene);

            return restAsyncExecuter.ExecutePostJsonTask(verifyMessageRequest);
        }

        public Task<IRestResponse<VerifyMessageSendedResponse>> SendVerifyCode0(VerifyMessageRequest verifyMessageRequest, string scene)
        {
            var restAsyncExecuter = new RestAsyncExecuter<VerifyMessageSendedResponse>(ApplicationParameter.UserServiceSApi
               + "/SendVerifyCode0?lang=" + ApplicationContext.Current.Language + "&scene=" + scene);

            return restAsyncExecuter.ExecutePostJsonTask(verifyMessageRequest);
        }

        /// <summary>
        /// Unlike the send calls, the URL carries only the scene and no lang.
        /// </summary>
        public Task<IRestResponse<VerifyResponse>> Verify(VerifyRequest verifyRequest, string scene)
        {
            var restAsyncExecuter = new RestAsyncExecuter<VerifyResponse>(ApplicationParameter.UserServiceSApi
                + "/api/userverify/Verify?scene=" + scene);

            return restAsyncExecuter.ExecutePostJsonTask(verifyRequest);
        }

        /// <summary>
        /// This is a GET on the auth service, and the body comes back wrapped in
        /// ResponseBaseV2&lt;ImageVerifyInfo&gt;.
        /// </summary>
        public Task<IRestResponse<ResponseBaseV2<ImageVerifyInfo>>> getImageVerifyCode(string scene)
        {
            var restAsyncExecuter = new RestAsyncExecuter<ResponseBaseV2<ImageVerifyInfo>>(ApplicationParameter.AuthServiceApi
                + "/account/captcha/image?scene=" + scene);
            return restAsyncExecuter.ExecuteGetParamTask();
        }

        /// <summary>
        /// All four values go into the query string. The long imgSid is converted to text by the
        /// concatenation, so 42 becomes &amp;sid=42.
        /// </summary>
        public Task<IRestResponse<ResponseBase>> sendPhoneVerifyCode_image(string phoneNumber, long imgSid, string imgCode, string scene)
        {
            var restAsyncExecuter = new RestAsyncExecuter<ResponseBase>(ApplicationParameter.AuthServiceApi
                + "/account/sendPhoneVerifyCode/v2?phone=" + phoneNumber + "&sid=" + imgSid + "&code=" + imgCode + "&scene=" + scene);
            return restAsyncExecuter.ExecuteGetParamTask();
        }
    }
}
