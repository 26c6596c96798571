/*
 * Adds a list of ServiceProductCount entries to the ResponseBase fields. The list starts as null
 * until it is set.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Issue.Model
{
    public class ServiceProductCountGetResponse : ResponseBase
    {
        /// <summary>
        /// 话务情况信息
        /// </summary>
        private List<ServiceProductCount> serviceProductCount;
        /// <summary>
        /// 话务情况信息get/set
        /// </summary>
        public List<ServiceProductCount> ServiceProductCount
        {
            get { return serviceProductCount; }
            set { this.serviceProductCount = value; }
        }
    }
}
