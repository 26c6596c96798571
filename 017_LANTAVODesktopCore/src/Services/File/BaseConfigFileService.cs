/*
 * Reads and writes one XML-serialized config object of type T under the profile's Config folder,
 * choosing the plain file or a per-instance Remote copy by the application's startup mode. Read
 * and Write switch on StartupMode and delegate to the Local or Remote variants, which resolve a
 * path through the overridable GetCurrentFilePath and then call ReadSpecificFile or
 * WriteSpecificFile. The path helpers create missing folders as a side effect, so even a read can
 * create directories. I/O and serialization failures are logged, not thrown: a read falls back to
 * CreateDefault, and a failed write is dropped.
 */
using System;
using System.IO;
using Zentelix.EsClient.Appilication;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Core.Services.File
{
    public abstract class BaseConfigFileService<T> : IConfigFileService<T> where T : ConfigFile<T>, new()
    {
        private const string CONFIG_FOLDER_NAME = "Config";
        protected const string LOG_NAME = "Config";
        protected const string REMOTE_FOLDER_NAME = "Remote";

        public abstract string FileName { get; }

        protected string RemoteFolderPath
        {
            get
            {
                // With UniqueId "abc" this yields Remote\abc, which GetCurrentFilePath then places
                // under the Config folder, giving Config\Remote\abc\FileName.
                return Path.Combine(REMOTE_FOLDER_NAME, ApplicationContext.Current.UniqueId);
            }
        }

        protected string RealFilePath
        {
            get
            {
                return this.GetCurrentFilePath(this.FileName);
            }
        }
        protected string RealRemoteFilePath
        {
            get
            {
                return this.GetCurrentFilePath(this.FileName, this.RemoteFolderPath);
            }
        }

        /// <summary>
        /// Without otherPath the result is Config\FileName; with one it is
        /// Config\otherPath\FileName, and that subfolder is created first. RealFilePath and
        /// RealRemoteFilePath both go through this method, so an override changes the layout for
        /// every read and write.
        /// </summary>
        protected virtual string GetCurrentFilePath(string fileName, string otherPath = null)
        {
            var configFolder = this.GetConfigFolder();
            if(string.IsNullOrWhiteSpace(otherPath))
            {
                return Path.Combine(configFolder, fileName);
            }
            else
            {
                var folderPath = Path.Combine(configFolder, otherPath);
                CheckAndCreateDirectory(folderPath);
                return Path.Combine(folderPath, fileName);
            }
        }

        /// <summary>
        /// folderPath不存在，则创建
        /// </summary>
        /// <param name="folderPath">目录的绝对路径</param>
        protected void CheckAndCreateDirectory(string folderPath)
        {
            if(Directory.Exists(folderPath))
            {
                return;
            }
            Directory.CreateDirectory(folderPath);
        }

        protected string GetConfigFolder()
        {
            // ProfilePath\Config is created on demand, so every path helper that calls this
            // touches the disk.
            var configFolder = Path.Combine(ApplicationParameter.ProfilePath, CONFIG_FOLDER_NAME);
            CheckAndCreateDirectory(configFolder);
            return configFolder;
        }

        #region IConfigFileService<T> Members

        /// <summary>
        /// Any startup mode other than Local or Remote returns default(T), which is null because T
        /// is constrained to a class, whereas Write throws for the same case.
        /// </summary>
        public T Read()
        {
            switch(ApplicationContext.Current.StartupMode)
            {
                case Enums.EnumStartupMode.Local:
                    return this.ReadLocal();
                case Enums.EnumStartupMode.Remote:
                    return this.ReadRemote();
                default:
                    return default(T);
            }
        }

        public virtual T ReadLocal()
        {
            return this.ReadSpecificFile(RealFilePath);
        }
        public virtual T ReadRemote()
        {
            return this.ReadSpecificFile(RealRemoteFilePath);
        }

        public void Write(T t)
        {
            switch(ApplicationContext.Current.StartupMode)
            {
                case Enums.EnumStartupMode.Local:
                    this.WriteLocal(t);
                    break;
                case Enums.EnumStartupMode.Remote:
                    this.WriteRemote(t);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public virtual void WriteLocal(T t)
        {
            this.WriteSpecificFile(RealFilePath, t);
        }
        public virtual void WriteRemote(T t)
        {
            this.WriteSpecificFile(RealRemoteFilePath, t);
        }

        #endregion    

        /// <summary>
        /// Never throws: a missing file, a null deserialization result or any exception all yield
        /// new T().CreateDefault(). Callers therefore get a default instead of an error and cannot
        /// tell it apart from a stored file.
        /// </summary>
        protected virtual T ReadSpecificFile(string fileName)
        {
            try
            {
                if(System.IO.File.Exists(fileName))
                {
                    var file = SerializationUtils.XmlDeserializeFromFile<T>(fileName);
                    return file == null ? new T().CreateDefault() : file;
                }
                return new T().CreateDefault();
            }
            catch(Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, fileName + " Read Config Error！", ex);
                return new T().CreateDefault();
            }
        }

        /// <summary>
        /// Creates the target's directory first, then File.WriteAllText replaces any existing
        /// content. On failure the exception is only logged, so the caller gets no signal that the
        /// write did not happen.
        /// </summary>
        protected virtual void WriteSpecificFile(string fileName, T t)
        {
            try
            {
                var fi = new FileInfo(fileName);
                var fileDir = fi.DirectoryName;
                CheckAndCreateDirectory(fileDir);
                System.IO.File.WriteAllText(fileName, SerializationUtils.XmlSerialize(t));
            }
            catch(Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, fileName + " Write Config Error！", ex);
            }
        }
    }

    /// <summary>
    /// Base for config types; with T : ConfigFile&lt;T&gt; each config class is its own T.
    /// CreateDefault returns a plain new T() and can be overridden to supply non-empty defaults.
    /// </summary>
    public class ConfigFile<T> where T : new()
    {
        public ConfigFile()
        {

        }

        public virtual T CreateDefault()
        {
            return new T();
        }
    }

}
