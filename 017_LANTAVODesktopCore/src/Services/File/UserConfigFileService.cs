/*
 * Extends the config file service so each user gets their own copy of the config in a folder named
 * by user id, and moves a file found one level above that folder into it on first read. The
 * current user comes from the session, falling back to the application context; with no user id at
 * all the base layout is used. Overloads taking a user id build that user's path directly, and
 * ReadAll scans every sibling user folder and collects each copy of the file that deserializes.
 * Reads fall back to defaults and write failures are logged, as in the base class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zentelix.EsClient.Appilication;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;

namespace LANTAVO.Desktop.Core.Services.File
{
    public abstract class UserConfigFileService<T> : BaseConfigFileService<T>, IUserConfigFileService<T> where T : ConfigFile<T>, new()
    {
        /// <summary>
        /// Defaults to FileName; subclasses can override it when the file to migrate from has
        /// another name. ReadSpecificFile looks for it one folder above the user folder.
        /// </summary>
        protected virtual string OldFileName
        {
            get
            {
                return FileName;
            }
        }
        protected virtual string UserId
        {
            get
            {
                // A non-empty session user id wins; otherwise ApplicationContext's user id is
                // used, which may itself be empty.
                var userId = UserSession.Current.UserId;
                return string.IsNullOrEmpty(userId) ? ApplicationContext.Current.UserId : userId;
            }
        }
        protected override string GetCurrentFilePath(string fileName, string otherPath = null)
        {
            var userId = this.UserId;
            if(string.IsNullOrWhiteSpace(userId))
            {
                return base.GetCurrentFilePath(fileName, otherPath);
            }

            var configFolder = this.GetConfigFolder();
            if(string.IsNullOrWhiteSpace(otherPath))
            {
                var folderPath = Path.Combine(configFolder, userId);
                this.CheckAndCreateDirectory(folderPath);
                return Path.Combine(folderPath, fileName);
            }
            else
            {
                var folderPath = Path.Combine(configFolder, otherPath, userId);
                this.CheckAndCreateDirectory(folderPath);
                return Path.Combine(folderPath, fileName);
            }
        }

        protected override T ReadSpecificFile(string fileName)
        {
            string oldFilePath = null;
            try
            {
                if(System.IO.File.Exists(fileName))
                {
                    var configFile = SerializationUtils.XmlDeserializeFromFile<T>(fileName);
                    return configFile == null ? new T().CreateDefault() : configFile;
                }
                else
                {
                    var fileInfo = new FileInfo(fileName);
                    var fName = fileInfo.Name;

                    var fileDir = fileInfo.Directory;
                    var currentDir = fileDir.FullName;
                    CheckAndCreateDirectory(currentDir);
                    // The parent of the file's folder, which for a user path is the folder that
                    // holds all user folders.
                    oldFilePath = Path.Combine(fileDir.Parent.FullName, OldFileName);
                    if(System.IO.File.Exists(oldFilePath))
                    {
                        var configFile = SerializationUtils.XmlDeserializeFromFile<T>(oldFilePath);
                        return configFile == null ? new T().CreateDefault() : configFile;
                    }
                    else
                    {
                        return new T().CreateDefault();
                    }
                }
            }
            catch(Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, fileName + " Read Config Error！", ex);
                return new T().CreateDefault();
            }
            finally
            {
                // Runs after either return and after a caught failure. oldFilePath stays null
                // unless the fallback branch was reached and MoveFile ignores null, so a move
                // happens only when the old file exists; it is attempted even if deserializing it
                // failed.
                this.MoveFile(oldFilePath, fileName);
            }
        }

        /// <summary>
        /// File.Move throws when the target already exists; that and any other failure is only
        /// logged, leaving the source where it is.
        /// </summary>
        private void MoveFile(string source, string target)
        {
            if(string.IsNullOrWhiteSpace(source) || !System.IO.File.Exists(source))
            {
                return;
            }
            try
            {
                System.IO.File.Move(source, target);
            }
            catch(Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, source + " move to " + target + " error.", ex);
            }
        }

        private string RealFilePathByUserId(string userId)
        {
            var folderPath = Path.Combine(base.GetConfigFolder(), userId);
            this.CheckAndCreateDirectory(folderPath);
            return Path.Combine(folderPath, this.FileName);
        }

        private string RealRemoteFilePathByUserId(string userId)
        {
            var folderPath = Path.Combine(this.GetConfigFolder(), REMOTE_FOLDER_NAME, ApplicationContext.Current.UniqueId, userId);
            this.CheckAndCreateDirectory(folderPath);

            return Path.Combine(folderPath, this.FileName);
        }


        #region IUserConfigFileService<T> Members

        /// <summary>
        /// Same mode switch as the parameterless Read, but for a named user; an unknown mode yields
        /// null.
        /// </summary>
        public T Read(string userId)
        {
            switch(ApplicationContext.Current.StartupMode)
            {
                case Core.Enums.EnumStartupMode.Local:
                    return ReadLocal(userId);
                case Core.Enums.EnumStartupMode.Remote:
                    return ReadRemote(userId);
                default:
                    return default(T);
            }

        }

        public virtual T ReadLocal(string userId)
        {
            return ReadSpecificFile(RealFilePathByUserId(userId));
        }

        public virtual T ReadRemote(string userId)
        {
            return ReadSpecificFile(RealRemoteFilePathByUserId(userId));
        }

        public void Write(T t, string userId)
        {
            switch(ApplicationContext.Current.StartupMode)
            {
                case Core.Enums.EnumStartupMode.Local:
                    WriteLocal(t, userId);
                    break;
                case Core.Enums.EnumStartupMode.Remote:
                    WriteRemote(t, userId);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public virtual void WriteLocal(T t, string userId)
        {
            WriteSpecificFile(RealFilePathByUserId(userId), t);
        }

        public virtual void WriteRemote(T t, string userId)
        {
            WriteSpecificFile(RealRemoteFilePathByUserId(userId), t);
        }

        /// <summary>
        /// An unknown startup mode gives an empty list here rather than null.
        /// </summary>
        public List<T> ReadAll()
        {
            switch(ApplicationContext.Current.StartupMode)
            {
                case Core.Enums.EnumStartupMode.Local:
                    return this.ReadLocalAll();
                case Core.Enums.EnumStartupMode.Remote:
                    return this.ReadRemoteAll();
                default:
                    return new List<T>();
            }
        }

        public virtual List<T> ReadLocalAll()
        {
            return this.ReadSpecificFileAll(RealFilePath);
        }

        public virtual List<T> ReadRemoteAll()
        {
            return this.ReadSpecificFileAll(RealRemoteFilePath);
        }

        private List<T> ReadSpecificFileAll(string fileName)
        {
            var targetFile = Path.GetFileName(fileName);
            var currentDir = new DirectoryInfo(Path.GetDirectoryName(fileName));
            var allDir = currentDir.Parent.GetDirectories();

            var result = new List<T>(allDir.Length);

            //遍历所有文件夹
            //对于每个文件夹
            //  是否有目标配置文件
            //  有：读
            //  没有：忽略
            //  Exception：log，忽略
            var localUserId = this.UserId;
            foreach(var subDir in allDir)
            {
                var folderName = subDir.Name;
                // string.Equals is an ordinal, case-sensitive match, so only a folder named
                // exactly Remote is skipped; in local mode this keeps the remote tree out of the
                // results.
                if(REMOTE_FOLDER_NAME.Equals(folderName))
                {
                    continue;
                }
                var eachFilePath = Path.Combine(subDir.FullName, targetFile);
                if(System.IO.File.Exists(eachFilePath))
                {
                    try
                    {
                        result.Add(SerializationUtils.XmlDeserializeFromFile<T>(eachFilePath));
                    }
                    catch(Exception ex)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, eachFilePath + " Read All Config Error！", ex);
                    }
                }
            }
            return result;
        }

        #endregion // IUserConfigFileService<T> Members
    }

}
