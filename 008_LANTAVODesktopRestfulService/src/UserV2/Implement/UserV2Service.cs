/*
 * Saves a user's aiops device mapping with a PUT through RestAsyncExecuter to the UserV2 endpoint
 * and returns the pending task.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.UserV2.Model;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.UserV2.Implement
{
    public class UserV2Service : IUserV2Service
    {
        #region UserAiopsDeviceMapping

        /// <summary>
        /// 新增或更改用户aiops设备信息映射
        /// </summary>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBaseV2>> SaveUserAiopsDeviceMapping(bool isChangeNobody, string token, UserAiopsDeviceMapping userAiopsDeviceMapping)
        {
            // A bool concatenated into a string becomes "True" or "False", so the query reads
            // isChangeNobody=True or isChangeNobody=False.
            var executer_edit = new RestAsyncExecuter<ResponseBaseV2>(ApplicationParameter.UserV2 + "/user/aiops/device/mapping?isChangeNobody=" + isChangeNobody, true);
            return executer_edit.ExecutePutTask(userAiopsDeviceMapping);
        }

        #endregion
    }
}
