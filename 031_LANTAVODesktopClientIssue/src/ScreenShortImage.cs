/*
 * ScreenShortImage holds one image file name in a settable property.
 */
namespace LANTAVO.Desktop.Client.Issue
{
    public class ScreenShortImage
    {
        public string ImgFileName { get; set; }
    }
}
