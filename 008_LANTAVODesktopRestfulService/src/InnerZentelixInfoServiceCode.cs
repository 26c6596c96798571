/*
 * Data row pairing one service code with its sid and region.
 */
namespace LANTAVO.Desktop.RestfulService
{
    public class InnerZentelixInfoServiceCode
    {
        public long id { get; set; }
        public long sid { get; set; }
        public string serviceRegion { get; set; }  
        public string serviceCode { get; set; }
    }
}
