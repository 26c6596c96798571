/*
 * Requests authorization results from the user service's WechatUser endpoints in three ways:
 * looking up a result by token seed, automatic authorization from an access token and open id, and
 * manual authorization from an open id alone. Each method drops null or empty inputs instead of
 * sending empty values, then sends whatever remains, even nothing. The region overload of
 * AutoAuthorize differs by writing the shared ApplicationParameter.ServiceRegion_Switch and taking
 * its base address from UserServiceSApi_Switch instead of UserServiceSApi.
 */
using System.Threading.Tasks;
using RestSharp;
using System.Collections.Generic;
using LANTAVO.Desktop.RestfulService.Authentication.Model;

namespace LANTAVO.Desktop.RestfulService.Authentication.Implement
{
    public class WechatAuthorizeService : IWechatAuthorizeService
    {
        /// <summary>
        /// 根据tokensed获取认证结果，成功时返回Token，失败时返回错误信息
        /// </summary>
        /// <param name="tokenSeed"></param>
        /// <returns></returns>
        public Task<IRestResponse<WechatAuthorizeResponse>> GetAuthorizeResult(string tokenSeed)
        {
            var url = LANTAVO.Common.ApplicationParameter.UserServiceSApi + "/WechatUser/Authorize/Result";

            var nameValues = new Dictionary<string, string>();
            // With a null or empty tokenSeed the dictionary stays empty, and the GET is still made
            // with no parameters.
            if (!string.IsNullOrEmpty( tokenSeed ))
            {
                nameValues.Add( "tokenSeed", tokenSeed );
            }

            var restAsyncExecuter = new RestAsyncExecuter<WechatAuthorizeResponse>( url );
            return restAsyncExecuter.ExecuteGetQueryParamTask( nameValues );
        }

        #region   AutoAuthorize
        /// <summary>
        /// 根据accessToken及openid获取认证token，成功返回Token，失败返回错误信息(如果OpenId为null,则使用默认企业微信配置；有指定服务区域,请使用重载方法)
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="openId"></param>
        /// <returns></returns>
        public Task<IRestResponse<WechatAuthorizeResponse>> AutoAuthorize(string accessToken, string openId)
        {
            var url = LANTAVO.Common.ApplicationParameter.UserServiceSApi + "/WechatUser/AutoAuthorize";

            var request = new AuthorizeRequest();
            // Only non-empty values are added, so passing both accessToken and openId as null or
            // empty posts an AuthorizeRequest with no entries.
            if (!string.IsNullOrEmpty( accessToken ))
            {
                request.Add("accessToken", accessToken);
            }

            if (!string.IsNullOrEmpty( openId ))
            {
                request.Add("openId", openId);
            }

            // This overload reads the fixed UserServiceSApi address and never touches
            // ServiceRegion_Switch.
            var restAsyncExecuter = new RestAsyncExecuter<WechatAuthorizeResponse>( url );
            return restAsyncExecuter.ExecutePostFormDicTask( request.DictionaryUtil );
        }
        /// <summary>
        /// 根据accessToken及openid获取认证token，成功返回Token，失败返回错误信息(如果OpenId为null,则使用默认企业微信配置)
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="openId"></param>
        /// <param name="serviceRegion"></param>
        /// <returns></returns>
        public Task<IRestResponse<WechatAuthorizeResponse>> AutoAuthorize(string accessToken, string openId, string serviceRegion)
        {
            // The region is written to the shared static before UserServiceSApi_Switch is read,
            // and nothing resets it afterwards, so the new value remains for later readers of
            // ServiceRegion_Switch.
            LANTAVO.Common.ApplicationParameter.ServiceRegion_Switch = serviceRegion;
            var url = LANTAVO.Common.ApplicationParameter.UserServiceSApi_Switch + "/WechatUser/AutoAuthorize";

            var request = new AuthorizeRequest();
            if (!string.IsNullOrEmpty( accessToken ))
            {
                request.Add("accessToken", accessToken);
            }

            if (!string.IsNullOrEmpty( openId ))
            {
                request.Add("openId", openId);
            }

            var restAsyncExecuter = new RestAsyncExecuter<WechatAuthorizeResponse>( url );
            return restAsyncExecuter.ExecutePostFormDicTask( request.DictionaryUtil );
        }
        #endregion

        #region ManualAuthorize
        /// <summary>
        /// 使用企业微信openid调用用户服务生成Token
        /// </summary>
        /// <param name="openId"></param>
        /// <returns></returns>
        public Task<IRestResponse<WechatAuthorizeResponse>> ManualAuthorize(string openId)
        {
            var url = LANTAVO.Common.ApplicationParameter.UserServiceSApi + "/WechatUser/ManualAuthorize";
            
            var request = new AuthorizeRequest();
            // Manual authorization sends at most the openId; when it is null or empty, the request
            // carries no entries at all.
            if (!string.IsNullOrEmpty( openId ))
            {
                request.Add("openId", openId);
            }
            
            var restAsyncExecuter = new RestAsyncExecuter<WechatAuthorizeResponse>( url );
            return restAsyncExecuter.ExecutePostFormDicTask( request.DictionaryUtil );
        }
        #endregion
    }
}
