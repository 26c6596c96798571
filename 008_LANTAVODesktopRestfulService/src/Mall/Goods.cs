/*
 * A sellable goods item with price, shelf status, category, and who created and shelved it and
 * when. Its DateTime fields use TimeZoneTransferConverter.
 */
using Newtonsoft.Json;
using System;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class Goods
    {
        public int GoodsId { get; set; }
        public string GoodsCode { get; set; }
        public string GoodsName { get; set; }
        public string Description { get; set; }
        public bool IsCharge { get; set; }
        public decimal Price { get; set; }
        public string PriceExtra { get; set; }
        public string ImageAddress { get; set; }
        public GoodsStatus Status { get; set; }
        public GoodsCategory GoodsCategory { get; set; }
        public String org_RTK { get; set; }
        public string org_Roid { get; set; }
        public String ProductCode { get; set; }
        public String CreateBy { get; set; }
        [JsonConverter(typeof(Desktop.Core.TimeZoneTransferConverter))]
        public DateTime CreateTime { get; set; }
        public String ShelfBy { get; set; }
        [JsonConverter(typeof(Desktop.Core.TimeZoneTransferConverter))]
        public DateTime ShelfTime { get; set; }

        /// <summary>
        /// Starts at 1, so a Goods turned straight into an order counts as one unit;
        /// Order.GetDetailData multiplies Price by it.
        /// </summary>
        private int quantity = 1;

        /// <summary>
        /// Excluded from JSON, so the quantity is client-side only and keeps its initial 1 after
        /// deserialization.
        /// </summary>
        [JsonIgnore]
        public int Quantity
        {
            get { return quantity; }
            set { quantity = value; }
        }
    }
}
