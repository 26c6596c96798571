/*
 * Holds one chat-file image record as read from a response: its ids, product code, service region,
 * and small and large image URLs.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LANTAVO.Desktop.RestfulService.ChatFile
{
    public class ChatFileImage
    {
        public long id { get; set; }
        public long sid { get; set; }
        public string productCode { get; set; }
        public string serviceRegion { get; set; }
        public string smallImgUrl { get; set; }
        public string bigImgUrl { get; set; }
    }
}
