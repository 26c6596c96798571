/*
 * Holds one knowledge point's detail row, with its text in HTML and plain form, plus keyword,
 * file, preview image and MD5 string fields.
 */
namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    public class KbDetail
    {
        public long id { get; set; }
        public long sid { get; set; }
        public long kbId { get; set; }
        public string title { get; set; }
        public string content { get; set; }
        public string contentNoHtml { get; set; }
        public string keyWords { get; set; }
        public string fileName { get; set; }
        public string fileNameV2 { get; set; }
        public string previewImageFileName { get; set; }
        public string md5Str { get; set; }
        public string lang { get; set; }
    }
}
