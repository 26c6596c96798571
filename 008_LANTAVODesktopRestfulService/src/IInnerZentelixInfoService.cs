/*
 * Declares lookups of inner Zentelix IPs and service codes, both taking a token, a sid and a
 * service region and returning lists in BaseResponse. It also declares an AdCheck call.
 */
using RestSharp;
using LANTAVO.Desktop.Domain.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService
{
    public interface IInnerZentelixInfoService
    {
        Task<IRestResponse<BaseResponse<List<InnerZentelixInfoIP>>>> GetInnerZentelixIP(string accessToken, long sid, String serviceRegion);

        Task<IRestResponse<BaseResponse<List<InnerZentelixInfoServiceCode>>>> GetInnerZentelixServiceCode(string accessToken, long sid, String serviceRegion);

        /// <summary>
        /// AdCheck takes a mail address and password with the token and returns a ResponseBase.
        /// </summary>
        Task<IRestResponse<ResponseBase>> AdCheck(string accessToken, string mail, string pwd);
    }
}
