/*
 * Hands out named working folders under the profile path (Cache, Image, HeadImage, Data, IMImage,
 * Cookie) and creates each one on demand. In remote startup mode every folder gets a
 * Remote\UniqueId suffix, so remote instances with different UniqueId values get separate folders,
 * while local mode uses the folder as is. Every getter follows the same steps: combine its name
 * with ProfilePath, adjust for the mode, then create the folder if it is missing.
 */
using System.IO;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Enums;

namespace LANTAVO.Desktop.Core.Services.Folder
{
    public class FolderService : IFolderService
    {
        /// <summary>
        /// 如果是远程应用，调整目录为 目录/Remote/LogBin.UniqueId/
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        private string AddjustRemoteMode(string folderPath)
        {
            // Example: ProfilePath\Cache becomes ProfilePath\Cache\Remote\abc when UniqueId is
            // abc.
            if(ApplicationContext.Current.StartupMode == EnumStartupMode.Remote)
            {
                return Path.Combine(folderPath, "Remote", ApplicationContext.Current.UniqueId);
            }
            else
            {
                return folderPath;
            }
        }

        /// <summary>
        /// 检查目录是否存在，如果不存在，创建
        /// </summary>
        /// <param name="folder">绝对路径</param>
        /// <returns>返回绝对路径</returns>
        private string GetOrCreateSpecificFolder(string folder)
        {
            // The mode adjustment happens before the existence check, so in remote mode the full
            // nested folder is created; Directory.CreateDirectory also creates any missing
            // parents.
            var specificFolder = AddjustRemoteMode(folder);
            if(!Directory.Exists(specificFolder))
            {
                Directory.CreateDirectory(specificFolder);
            }
            return specificFolder;
        }

        public string GetCacheFolder()
        {
            var cacheFolder = Path.Combine(ApplicationParameter.ProfilePath, "Cache");
            return this.GetOrCreateSpecificFolder(cacheFolder);
        }

        public string GetImageFolder()
        {
            var imageFolder = Path.Combine(ApplicationParameter.ProfilePath, "Image");
            return GetOrCreateSpecificFolder(imageFolder);
        }

        public string GetHeadImageFolder()
        {
            var headImageFolder = Path.Combine(ApplicationParameter.ProfilePath, "HeadImage");
            return this.GetOrCreateSpecificFolder(headImageFolder);
        }

        public string GetDataFolder()
        {
            var dataFolder = Path.Combine(ApplicationParameter.ProfilePath, "Data");
            return this.GetOrCreateSpecificFolder(dataFolder);
        }
        public string GetIMImageFolder()
        {
            var folder = Path.Combine(ApplicationParameter.ProfilePath, "IMImage");
            return this.GetOrCreateSpecificFolder(folder);
        }

        public string GetCookieFolder()
        {
            var folder = Path.Combine(ApplicationParameter.ProfilePath, "Cookie");
            return this.GetOrCreateSpecificFolder(folder);
        }
    }
}
