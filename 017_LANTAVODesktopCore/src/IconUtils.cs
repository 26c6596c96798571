/*
 * Loads WPF BitmapImages, either from a named file in the image folder reported by FolderService
 * or from an image embedded in this assembly. ReadIcon uses the embedded image as its fallback.
 * File images are read fully into memory and decoded from a MemoryStream. Both loaders catch their
 * own errors and return null.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using LANTAVO.Desktop.Core.Services.Folder;
using System.Reflection;

namespace LANTAVO.Desktop.Core
{
    public class IconUtils
    {
        /// <summary>
        /// A blank name returns null. A missing file or any exception falls back to the embedded
        /// image. A file that exists but fails to decode yields null, because ReadImageFromFile
        /// catches its own errors and returns null.
        /// </summary>
        public static BitmapImage ReadIcon(string iconName)
        {
            BitmapImage bitmapImage = null;

            try
            {
                if (!string.IsNullOrWhiteSpace(iconName))
                {
                    var config = new FolderService();
                    string filePath = Path.Combine(config.GetImageFolder(), iconName);

                    if (File.Exists(filePath))
                    {
                        bitmapImage = ReadImageFromFile(filePath);
                    }
                    else
                    {
                        bitmapImage = EmbeddedResourceToBitmapImage("SCP.Desktop.Core.Resources.tool.png");
                    }
                }
            }
            catch (Exception)
            {
                bitmapImage = EmbeddedResourceToBitmapImage("SCP.Desktop.Core.Resources.tool.png");
            }

            return bitmapImage;
        }

        public static BitmapImage ReadImageFromFile(string filePath)
        {
            BitmapImage bitmapImage = null;

            try
            {
                using (BinaryReader reader = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read)))
                {
                    FileInfo fileInfo = new FileInfo(filePath);
                    // Reading the whole file into a byte array lets the image decode from memory,
                    // so the file is not held open after the using block ends.
                    byte[] bytes = reader.ReadBytes((int)fileInfo.Length);
                    reader.Close();

                    bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = new MemoryStream(bytes);
                    bitmapImage.EndInit();
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;// freeze bitmap in memory
                }
            }
            catch (Exception)
            {
                return null;
            }

            return bitmapImage;
        }

        public static BitmapImage EmbeddedResourceToBitmapImage(string embeddedResource)
        {
            BitmapImage image = null;

            try
            {
                image = new BitmapImage();
                image.BeginInit();
                // The name is resolved against the assembly that contains this class, so it must
                // match a resource embedded there. A wrong name ends in a null result through the
                // catch below.
                image.StreamSource = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource);
                image.EndInit();
            }
            catch
            {
                image = null;
            }

            return image;
        }

        public IconUtils()
        {
        }
    }
}
