using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// Compares the customer's text service contract on the server with the one the chat window
    /// started with (ChatConst.HasOwnerService, HasTextService, OwnerServiceStaffUserInfo).
    /// </summary>
    public static class TextServiceContractCheckHelper
    {
        /// <summary>
        /// Asks for the current service staff of the logged-in customer's product, blocking up to 5 s.
        /// staffUserInfo is the staff now serving the customer (null unless the owner service stands).
        /// </summary>
        public static TextServiceContractChangeType CheckTextServiceContract(out StaffUserInfo staffUserInfo)
        {
            staffUserInfo = null;
            UserSession user = ChatConst.CurrentUser;
            var productInfo = user.CustomerBasicInfo.ProductInfo;
            Task<RestSharp.IRestResponse<ServiceStaffGetResponse>> task = new UserService().GetServiceStaffInfo(user.AccessToken, user.UserId, productInfo.ProductCode, user.ServiceRegion);
            task.Wait(5000);
            if (task.Status != TaskStatus.RanToCompletion || task.Result == null || task.Result.Data == null)
            {
                LogHelper.OperationLog("Chat", "check text service contract: get service staff info fail.");
                return TextServiceContractChangeType.Error;
            }
            ServiceStaffGetResponse response = task.Result.Data;

            // The text service itself ended.
            if (ChatConst.HasTextService && !response.HasTextService)
            {
                return TextServiceContractChangeType.NonTextChange;
            }
            // From a team to an owner consultant, or back.
            if (ChatConst.HasOwnerService != response.HasOwnerService)
            {
                return TextServiceContractChangeType.TeamOwnerChange;
            }
            if (!response.HasOwnerService)
            {
                return TextServiceContractChangeType.None;
            }
            // The owner service stands: its consultant must be set, and may have changed.
            StaffUserInfo current = response.StaffUserInfo;
            if (current == null || string.IsNullOrWhiteSpace(current.UserId))
            {
                return TextServiceContractChangeType.OwnerStaffSettingWrong;
            }
            staffUserInfo = current;
            StaffUserInfo old = ChatConst.OwnerServiceStaffUserInfo;
            if (old == null || old.UserId != current.UserId)
            {
                return TextServiceContractChangeType.OwnerStaffChagne;
            }
            return TextServiceContractChangeType.None;
        }
    }
}
