/*
 * Response wrapper whose constructor pre-creates ChatFileImage, so the property is non-null unless
 * null is assigned.
 */
namespace LANTAVO.Desktop.RestfulService.ChatFile.Model
{
    public class ChatFileImageGetResponse : ResponseBase
    {
        public ChatFileImageGetResponse()
        {
            ChatFileImage = new ChatFileImage();
        }
        public ChatFileImage ChatFileImage { get; set; }
    }
}
