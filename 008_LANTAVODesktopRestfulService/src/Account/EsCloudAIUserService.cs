/*
 * Two response shapes for token results. DigiKnowTokenResponse keeps status, message and data all
 * as strings, and MarketSSOTokenResult adds a token to ResponseBase.
 */
using LANTAVO.Common;


namespace LANTAVO.Desktop.RestfulService.Account
{
    public class DigiKnowTokenResponse
    {
        //        status: 1 成功  0失败
        public string status { get; set; }
        //msg: 提示消息
        public string msg { get; set; }
        //data: 返回的数据 例如返回的token
        public string data { get; set; }
    }

    public class MarketSSOTokenResult : ResponseBase
    {
        public string token { get; set; }
    }
}
