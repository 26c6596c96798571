/*
 * Response wrapper that adds one page of Goods, as a list, to ResponseBase.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class GooodsListResponse:ResponseBase
    {
        public GooodsListResponse() : base() { }
        public List<Goods> GoodsList { get; set; }
    }
}
