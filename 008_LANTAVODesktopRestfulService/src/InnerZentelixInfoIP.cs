/*
 * Data row for one inner IP entry, tied to a sid and region.
 */
namespace LANTAVO.Desktop.RestfulService
{
    public class InnerZentelixInfoIP
    {
        public long id { get; set; }
        public long sid { get; set; }
        public string serviceRegion { get; set; }
        public string ip { get; set; }
    }
}
