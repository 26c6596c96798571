/*
 * Response extending ResponseBase whose user list has no initializer, so it is null until set.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public class DepartmentUsersGetResponse : ResponseBase
    {
        public List<DepartmentUser> departmentUsers { get; set; }
    }
}
