/*
 * Response wrapper that adds a single Goods to ResponseBase.
 */
namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class GoodsResponse : ResponseBase
    {
        public GoodsResponse() : base() { }
        public Goods Goods { get; set; }
    }
}
