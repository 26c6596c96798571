/*
 * Response extending ResponseBase with a customer level list that the constructor sets to empty
 * rather than null.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public class CustomerLevelResponse : ResponseBase
    {
        public CustomerLevelResponse()
        {
            CustLevelVOList = new List<CustomerLevel>();
        }

        /// <summary>
        /// 客户等级列表
        /// </summary>
        public List<CustomerLevel> CustLevelVOList { get; set; }
    }
}
