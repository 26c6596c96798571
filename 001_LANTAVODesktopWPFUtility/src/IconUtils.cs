/*
 * Resolves an icon name to a file in the image folder supplied by FolderService and loads it as a
 * BitmapImage, falling back to the tool.png image embedded in this assembly when the file is
 * missing or the lookup throws. Blank names give null. The loading helpers catch their own errors
 * and return null instead of throwing.
 */
using System;
using LANTAVO.Desktop.Core.Services.Folder;
using System.IO;
using System.Windows.Media.Imaging;

namespace LANTAVO.Desktop.WPF.Utility
{
    public class IconUtils
    {
        public static BitmapImage ReadIcon(string iconName)
        {
            BitmapImage toRet = null;
            try
            {
                // Null, empty or whitespace names skip all loading and return null, not the
                // fallback image.
                if (!string.IsNullOrWhiteSpace(iconName))
                {
                    FolderService folderSvc = new FolderService();

                    string iconPath = Path.Combine(folderSvc.GetImageFolder(), iconName);

                    // A file that exists but cannot be read or decoded gives null from
                    // ReadImageFromFile, not the fallback.
                    if (File.Exists(iconPath))
                    {
                        toRet = ReadImageFromFile(iconPath);
                    }
                    else
                    {
                        toRet = EmbeddedResourceToBitmapImage("LANTAVO.Desktop.WPF.Utility.Resources.tool.png");
                    }
                }
            }
            catch (Exception)
            {
                // Reached by failures in the folder lookup or Path.Combine, such as invalid path
                // characters in the name.
                toRet = EmbeddedResourceToBitmapImage("LANTAVO.Desktop.WPF.Utility.Resources.tool.png");
            }

            return toRet;
        }

        public static BitmapImage ReadImageFromFile(string filePath)
        {
            BitmapImage bitmap = null;
            try
            {
                using (BinaryReader reader = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read)))
                {
                    FileInfo fileInfo = new FileInfo(filePath);
                    // The whole file is copied into memory, so the bitmap decodes from a
                    // MemoryStream rather than from the file stream closed by the using block.
                    byte[] bytes = reader.ReadBytes((int)fileInfo.Length);
                    reader.Close();
                    bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.StreamSource = new MemoryStream(bytes);
                    bitmap.EndInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                }
            }
            catch (Exception)
            {
                return null;
            }
            return bitmap;
        }

        public static BitmapImage EmbeddedResourceToBitmapImage(string embeddedResource)
        {
            BitmapImage bitmap = null;

            try
            {
                bitmap = new BitmapImage();
                bitmap.BeginInit();
                // The executing assembly is this one. An unknown resource name yields a null
                // stream, so EndInit fails and the catch returns null.
                bitmap.StreamSource = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource);
                bitmap.EndInit();
            }
            catch
            {
                bitmap = null;
            }

            return bitmap;
        }


    }
}
