/*
 * Builds WPF BitmapImage objects from a resource embedded in this assembly or from an image file.
 */
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace LANTAVO.Common
{
    public class ImageHelper
    {
        /// <summary>
        /// The argument must be the full manifest resource name. Any exception while loading
        /// returns null instead of a partial image.
        /// </summary>
        public static BitmapImage EmbeddedResourceToBitmapImage(string embeddedResource)
        {
            BitmapImage bitmapImage = null;
            try
            {
                bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource);
                bitmapImage.EndInit();
            }
            catch
            {
                bitmapImage = null;
            }
            return bitmapImage;
        }

        private static BitmapImage ReadImageFromFile(string filePath)
        {
            BitmapImage bitmapImageRes = null;
            // The whole file is read into memory and the reader closed before decoding, so the
            // image does not keep the file open. The int cast limits this to files under 2 GB.
            using (var binaryReader = new BinaryReader(File.Open(filePath, FileMode.Open)))
            {
                FileInfo fileInfo = new FileInfo(filePath);
                byte[] imgBytes = binaryReader.ReadBytes((int)fileInfo.Length);
                binaryReader.Close();


                bitmapImageRes = new BitmapImage();
                bitmapImageRes.BeginInit();
                bitmapImageRes.StreamSource = new MemoryStream(imgBytes);
                bitmapImageRes.EndInit();
                bitmapImageRes.CacheOption = BitmapCacheOption.OnLoad;
            }

            return bitmapImageRes;
        }
    }
}
