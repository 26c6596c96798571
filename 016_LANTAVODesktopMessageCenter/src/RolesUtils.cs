/*
 * Checks and filters lists of role names against fixed sets of staff, customer, supervisor and
 * consultant roles. It also fetches a user's roles from the user service and caches them per user
 * id.
 */
using System.Collections.Generic;
using System.Linq;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using RestSharp;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// 坐席角色相关工具类
    /// </summary>
    public class RolesUtils
    {
        /// <summary>
        /// 检查是否坐席角色
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool CheckIsStaff(List<string> list)
        {
            // True when the list holds any of the five staff role names.
            return (list.Contains("customerService") ||
                                    list.Contains("customerServiceSupervisor") ||
                                    list.Contains("rdService") ||
                                    list.Contains("superManager") ||
                                    list.Contains("customerServiceAgent"));
        }
        /// <summary>
        /// 检查是否是客户角色
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool CheckIsCustomer(List<string> list)
        {
            // True when the list holds any of the three customer role names.
            return (list.Contains("endUser") ||
                                    list.Contains("mis") ||
                                    list.Contains("superadmin"));
        }
        /// <summary>
        /// 检查是否为坐席主管角色
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool CheckIsStaffSupervisor(List<string> list)
        {
            // A null list gives false here. Otherwise the result is true when either supervisor
            // role name is present.
            return list != null && (list.Contains("customerServiceSupervisor") ||
                list.Contains("superManager"));
        }
        /// <summary>
        /// 检查是否为学生之家顾问角色
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool CheckIsConsultant(List<string> list)
        {
            return list.Contains("aieomConsultant") || list.Contains("aieomConsultantSupervisor");
        }

        /// <summary>
        /// 过滤出坐席角色列表
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static List<string> FilterStaffRole(List<string> list)
        {
            // A null or empty list is returned as it is. Otherwise a new list is built and
            // returned.
            if (list == null || list.Count <= 0)
            {
                return list;
            }
            // Keeps only the roles that are not one of the five staff role names. For example,
            // ["endUser","rdService"] gives ["endUser"].
            list = list.Where(x => x != "customerService" &&
                                   x != "customerServiceSupervisor" &&
                                   x != "rdService" &&
                                   x != "superManager" &&
                                   x != "customerServiceAgent").ToList();
            return list;
        }

        /// <summary>
        /// 过滤出客户角色列表
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static List<string> FilterCustomerRole(List<string> list)
        {
            if (list == null || list.Count <= 0)
            {
                return list;
            }
            // Keeps only the roles that are not one of the three customer role names.
            list = list.Where(x => x != "endUser" &&
                                   x != "mis" &&
                                   x != "superadmin").ToList();
            return list;
        }

        /// <summary>
        /// Maps a user id to the roles fetched for it. The shown code never removes an entry, so a
        /// user's roles are fetched once and reused from then on.
        /// </summary>
        private static Dictionary<string, List<string>> _cacheUserRole =  new Dictionary<string, List<string>>();

        public static List<string> GetUserRole(string userId, string accessToken)
        {

            if (_cacheUserRole.ContainsKey(userId))
            {
                return _cacheUserRole[userId];
            }
            var result = new List<string>();
            IUserService service = new UserService();
            var userRoles = service.GetUserRoles(accessToken, userId);
            // Waits at most 3 seconds; on timeout an empty list is returned and nothing is cached.
            if (!userRoles.Wait(3000))
            {
                return result;
            }

            // A null result or null Data is logged and not cached, so the next call for the user
            // asks the service again and an empty list is returned for now.
            if (userRoles.Result != null && userRoles.Result.Data != null)
            {
                result = userRoles.Result.Data;
                // Checks the key again before Add, which would throw if the key were already
                // present.
                if (!_cacheUserRole.ContainsKey(userId))
                {
                    _cacheUserRole.Add(userId, result);
                }
            }
            else
            {
                // The log includes the response Content when a result exists.
                LogHelper.ExceptionLog(MessageConst.LOG_NAME, "can't get userRoles", userRoles.Result != null ? userRoles.Result.Content : null);
            }

            return result;
        }
    }
}
