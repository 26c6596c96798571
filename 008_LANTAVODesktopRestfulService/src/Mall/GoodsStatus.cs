/*
 * Goods shelf states numbered 0 to 2 in declaration order.
 */
namespace LANTAVO.Desktop.RestfulService.Mall
{
    /// <summary>
    /// 商品状态
    /// </summary>
    public enum GoodsStatus
    {
        /// <summary>
        /// Without a string converter, Json.NET writes these as numbers, so reordering members
        /// changes their serialized values.
        /// </summary>
        UnShelf,
        Shelf,
        Dropoff
    }
}
