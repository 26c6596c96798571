/*
 * Obtains login results from the user service in two ways: exchanging an existing token through
 * /api/tokenlogin, or sending a username and password to /api/login/V2. Both return a
 * ZentelixAuthorizeResponse task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
// ReSharper disable All


namespace LANTAVO.Desktop.RestfulService.Authentication.Implement
{
    public class ZentelixAuthorizeService : IZentelixAuthorizeService
    {
        /// <summary>
        /// 快速登录 使用Access Token
        /// </summary>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<Model.ZentelixAuthorizeResponse>> AutoAuthorize(string accessToken)
        {
            var url = LANTAVO.Common.ApplicationParameter.UserServiceSApi + @"/api/tokenlogin";
            var request = new Model.AuthorizeRequest();
            // A null or empty token is left out, so the post then carries no entries.
            if(!string.IsNullOrEmpty( accessToken ))
            {
                request.Add("token", accessToken );
            }
            
            var restAsyncExecuter = new RestAsyncExecuter<Model.ZentelixAuthorizeResponse>( url );
            
            return restAsyncExecuter.ExecutePostFormDicTask( request.DictionaryUtil );
        }

        public Task<IRestResponse<Model.ZentelixAuthorizeResponse>> ZentelixAuthorize(string itCode, string password)
        {
            var urlSb = new System.Text.StringBuilder( LANTAVO.Common.ApplicationParameter.UserServiceSApi );
            urlSb.Append( @"/api/login/V2" );
            // A null or empty itCode becomes an empty username; itCode abc gives
            // .../api/login/V2?username=abc&password= with nothing after the final equals sign.
            urlSb.Append( @"?username="); urlSb.Append( string.IsNullOrEmpty( itCode ) ? string.Empty : itCode );
            urlSb.Append( @"&password=" );
            var url = urlSb.ToString();
            /// 调整成Post密码内容 20180427
            var namevaluecollection = new Dictionary<string, object>();
            // The password itself passes through AESHelper.Encryption_AES and travels in the
            // posted dictionary under password_encrypt, never in the URL.
            namevaluecollection.Add("password_encrypt", SCP.Encryption.AESHelper.Encryption_AES(password));
            var restAsyncExecuter = new RestAsyncExecuter<Model.ZentelixAuthorizeResponse>( url );
            return restAsyncExecuter.ExecutePostTask( namevaluecollection);
        }
    }
}
