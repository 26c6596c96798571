/*
 * Declares the calls that send verification codes by phone, by mail or through a request object,
 * the call that checks a submitted code, and an image-captcha flow. UserVerifyService implements
 * these calls. Sending a code returns VerifyMessageSendedResponse, and checking a code returns
 * VerifyResponse.
 */
using RestSharp;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public interface IUserVerifyService
    {
        /// <summary>
        /// The implementation posts the phone number as a raw string body, not as JSON.
        /// </summary>
        Task<IRestResponse<VerifyMessageSendedResponse>> SendPhoneVerifyCode(string phoneNumber, string scene);
        /// <summary>
        /// 发送邮件验证码
        /// </summary>
        /// <param name="mailReceiver">邮箱地址</param>
        /// <param name="scene">渠道标识：EAsyTalkMobile、EAsyTalkPC、CSA1PC等等</param>
        /// <returns></returns>
        Task<IRestResponse<VerifyMessageSendedResponse>> SendMailVerifyCode(string mailReceiver, string scene);
        /// <summary>
        /// 发送验证码
        /// </summary>
        /// <param name="verifyMessageRequest">验证信息</param>
        /// <param name="scene">渠道标识：EAsyTalkMobile、EAsyTalkPC、CSA1PC、XSMB等等</param>
        /// <returns></returns>
        Task<IRestResponse<VerifyMessageSendedResponse>> SendVerifyCode(VerifyMessageRequest verifyMessageRequest, string scene);

        /// <summary>
        /// This call takes only a phone number and no scene. The implementation puts the number in
        /// the query string.
        /// </summary>
        Task<IRestResponse<VerifyMessageSendedResponse>> CheckActiveAccountByCellPhoneForCN(string phoneNumber);

        Task<IRestResponse<VerifyMessageSendedResponse>> SendVerifyCodeForCN(VerifyMessageRequest verifyMessageRequest, string scene);

        Task<IRestResponse<VerifyMessageSendedResponse>> SendVerifyCodeByMail(VerifyMessageRequest verifyMessageRequest, string scene);

        /// <summary>
        /// SendVerifyCode0 posts the same request shape as SendVerifyCode but always uses its own
        /// path.
        /// </summary>
        Task<IRestResponse<VerifyMessageSendedResponse>> SendVerifyCode0(VerifyMessageRequest verifyMessageRequest, string scene);

        /// <summary>
        /// Verify is the checking step, and it is the only call here that returns VerifyResponse.
        /// </summary>
        Task<IRestResponse<VerifyResponse>> Verify(VerifyRequest verifyRequest, string scene);

        /// <summary>
        /// The two lower-case-named image calls go to the auth service rather than the user service
        /// and return the ResponseBaseV2 and ResponseBase wrappers.
        /// </summary>
        Task<IRestResponse<ResponseBaseV2<ImageVerifyInfo>>> getImageVerifyCode(string scene);
        Task<IRestResponse<ResponseBase>> sendPhoneVerifyCode_image(string phoneNumber, long imgSid, string imgCode, string scene);
    }
}
