/*
 * A goods category node that links up to its parent and down to its children, so categories form a
 * tree. CreateTime passes through TimeZoneTransferConverter.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class GoodsCategory
    {
        public int CategoryId { get; set; }
        public string Name { get; set; }
        [JsonConverter(typeof(Desktop.Core.TimeZoneTransferConverter))]
        public DateTime CreateTime { get; set; }
        public string CreateBy { get; set; }
        public GoodsCategory ParentGoodsCategory { get; set; }
        public IList<GoodsCategory> ChildCategory { get; set; }
    }
}
