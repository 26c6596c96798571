/*
 * Declares calls that change one user's status and read the status of one user or a list of users.
 */
using RestSharp;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public interface IUserStatusService
    {
        /// <summary>
        /// This call returns an untyped response, so its caller gets no deserialized body.
        /// </summary>
        Task<IRestResponse> ModifyUserStatus(string userId, int status, string accessToken);

        Task<IRestResponse<List<UserStatus>>> GetUserStatus(string userId, string accessToken, List<string> userIds);

        /// <summary>
        /// This is the only member that returns the response directly rather than a task.
        /// </summary>
        IRestResponse<int> GetOneUserStatus(string userId, string accessToken, string Id);
    }
}
