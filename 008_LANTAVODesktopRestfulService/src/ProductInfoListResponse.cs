/*
 * Carries a ProductInfo list on top of the ResponseBase fields.
 */
using System.Collections.Generic;
using LANTAVO.Desktop.Domain.Model;

namespace LANTAVO.Desktop.RestfulService
{
    public class ProductInfoListResponse : ResponseBase
    {
        public List<ProductInfo> ProductInfoList { get; set; }
    }
}
