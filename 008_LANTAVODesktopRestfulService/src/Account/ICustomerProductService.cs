/*
 * Declares the asynchronous calls that read product information for a customer service code, a
 * staff user, a set of permission codes or the whole catalogue, plus quick-install and
 * product-setting lookups. Each call returns a task that wraps a RestSharp response.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using RestSharp;
using LANTAVO.Desktop.Domain.Model;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public interface ICustomerProductService
    {
        /// <summary>
        /// The language argument is optional and defaults to an empty string when a caller leaves
        /// it out.
        /// </summary>
        Task<IRestResponse<List<ProductInfo>>> GetProductInfos(String customerServiceCode, String language = "");

        Task<IRestResponse<List<ProductInfo>>> GetStaffProductInfos(String userId, String token);

        Task<IRestResponse<List<ProductInfo>>> GetAllProductInfos();

        Task<IRestResponse<ResponseBase>> GetProductInfosByPermission(string customerServiceCode, string[] permissionCode, string language = "");

        Task<IRestResponse<QuickInstallResponse>> GetQuickInstallInfo(string token, string serviceCode, List<QuickInstallMachineInfo> quickInstallMachineInfoList);

        /// <summary>
        /// productCode defaults to an empty string and findChatfileConfig defaults to true when
        /// they are omitted.
        /// </summary>
        Task<IRestResponse<ProductSettingResponse>> GetProductSetting(string sid, string serviceRegion, string productCode = "", bool findChatfileConfig = true);
    }
}
