/*
 * Verifies an installation directory against an XML manifest of relative paths and MD5 values. It
 * repairs mismatched files from a primary or backup base URL and deletes files the manifest does
 * not list. Check validates the directory, makes sure a parseable manifest exists locally and then
 * hands it to CheckCore. The manifest may be downloaded from one of two URLs, and a corrupt copy
 * is deleted and fetched again once. CheckCore classifies each manifest entry as ignored, passed,
 * redownloaded or failed, then handles the files left over on disk, collecting counts, per-file
 * details and elapsed time in one FileHashCheckResult. Skipping is driven by a fixed extension
 * set, a fixed file-name set and an optional caller predicate.
 */
using Zentelix.Mars.AutoUpdate;
using LANTAVO.Common.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace LANTAVO.Common
{
    public class FileHashCheckHelper
    {
        private static HashSet<string> _ignoreExt;

        /// <summary>
        /// Created on first use with a case-insensitive comparer, so ".LOG" and ".log" are both
        /// skipped.
        /// </summary>
        private static HashSet<string> IgnoreExt
        {
            get
            {
                HashSet<string> ignoreExt = _ignoreExt;
                if (ignoreExt == null)
                {
                    ignoreExt = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".ini", ".txt", ".log" };
                    _ignoreExt = ignoreExt;
                }
                return ignoreExt;
            }
        }

        private static HashSet<string> _ignoreFile;
        /// <summary>
        /// In the repair pass this set is matched against the manifest's relative path, and in the
        /// delete pass against the bare file name. As a result, the repair pass only skips a
        /// manifest file listed at the root of the base directory.
        /// </summary>
        private static HashSet<string> IgnoreFile
        {
            get
            {
                HashSet<string> ignoreFile = _ignoreFile;
                if (ignoreFile == null)
                {
                    ignoreFile =
                        new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "FileManifest.xml" };
                    _ignoreFile = ignoreFile;
                }
                return ignoreFile;
            }
        }

        /// <param name="baseDir"></param>
        /// <param name="fileManifestPath"></param>
        /// <param name="cloudBaseUrl"></param>
        /// <param name="cloudBaseUrlBak"></param>
        /// <param name="fileManifestCloudUrl"></param>
        /// <param name="fileManifestCloudUrlBak"></param>
        /// <param name="afterFixed">传入结果，和所修复文件全路径。//afterFixed 可以为 null</param>
        /// <param name="checkResult"></param>
        /// <returns></returns>
        public static bool Check(
            string baseDir, string fileManifestPath,
            string cloudBaseUrl, string cloudBaseUrlBak,
            string fileManifestCloudUrl, string fileManifestCloudUrlBak,
            Action<FileHashCheckResult, string> afterFixed,
            Func<string, bool> ignoreFunc,
            out FileHashCheckResult checkResult)
        {
            // A blank or missing base directory returns false with a null result before any
            // manifest work or download happens.
            if (string.IsNullOrWhiteSpace(baseDir))
            {
                checkResult = null;
                return false;
            }
            if (!Directory.Exists(baseDir))
            {
                checkResult = null;
                return false;
            }
            FileManifest fileManifest;
            // False here means no manifest could be obtained or parsed. checkResult stays null,
            // which separates this case from a completed check that found problems.
            if (!CheckFileManifest(fileManifestPath,
                fileManifestCloudUrl, fileManifestCloudUrlBak, out fileManifest))
            {
                checkResult = null;
                return false;
            }
            return CheckCore(baseDir, fileManifest, cloudBaseUrl, cloudBaseUrlBak, afterFixed, ignoreFunc,out checkResult);

        }
        /// <summary>
        /// The loop runs at most twice because tryCount starts at 1. A manifest that fails to parse
        /// is deleted once and fetched again, and a second parse failure breaks out with false. If
        /// the file is missing and no primary URL is given, it returns false straight away.
        /// </summary>
        private static bool CheckFileManifest(string fileManifestPath,
            string fileManifestCloudUrl, string fileManifestCloudUrlBak, out FileManifest fileManifest)
        {
            if (string.IsNullOrWhiteSpace(fileManifestPath))
            {
                fileManifest = null;
                return false;
            }

            int tryCount = 1;
            string errorMsg;

            while (true)
            {
                if (!File.Exists(fileManifestPath))
                {
                    if (string.IsNullOrWhiteSpace(fileManifestCloudUrl))
                    {
                        fileManifest = null;
                        return false;
                    }
                    // The backup URL is tried only when the primary download throws. A null MD5
                    // switches off checksum verification for the manifest itself, and the shared
                    // errorMsg is discarded.
                    if (
                        !DownloadCore(fileManifestCloudUrl, fileManifestPath, null, out errorMsg)
                        &&
                        !DownloadCore(fileManifestCloudUrlBak, fileManifestPath, null, out errorMsg)
                        )
                    {
                        fileManifest = null;
                        return false;
                    }

                }
                if (LoadFileManifest(
                     File.ReadAllText(fileManifestPath), out fileManifest))
                {
                    return true;
                }
                else
                {
                    if (tryCount > 0)
                    {
                        // Deleting the bad copy makes the next pass find no file and take the
                        // download branch. If the delete fails, the method gives up instead of
                        // parsing the same file again.
                        if (!DeleteFileCore(fileManifestPath, out errorMsg))
                        {
                            fileManifest = null;
                            return false;
                        }
                        else
                        {
                            tryCount--;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            fileManifest = null;
            return false;
        }

        /// <summary>
        /// Blank content and any deserialization exception both return false with a null manifest,
        /// so callers only see success or failure.
        /// </summary>
        public static bool LoadFileManifest(
            string fileManifestContent, out FileManifest fileManifest)
        {
            if (string.IsNullOrWhiteSpace(fileManifestContent))
            {
                fileManifest = null;
                return false;
            }
            try
            {
                fileManifest = XmlHelper.Deserialize<FileManifest>(fileManifestContent);
            }
            catch
            {
                fileManifest = null;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Public so a caller that already holds a loaded manifest can skip Check's download step.
        /// </summary>
        public static bool CheckCore(string basePath,
            FileManifest fileManifest,
            string cloudBaseUrl, string cloudBaseUrlBak, Action<FileHashCheckResult, string> afterFixed,
            Func<string, bool> ignoreFunc,
            out FileHashCheckResult checkResult)
        {
            if (string.IsNullOrWhiteSpace(basePath))
            {
                checkResult = null;
                return false;
            }
            if (fileManifest == null)
            {
                checkResult = null;
                return false;
            }
            // A file path is accepted and replaced by its containing directory, so C:\App\main.exe
            // is treated as C:\App.
            if (File.Exists(basePath))
            {
                basePath = new FileInfo(basePath).Directory.FullName;
            }
            if (!Directory.Exists(basePath))
            {
                checkResult = null;
                return false;
            }

            var fileEntryCollection = fileManifest.Files;

            checkResult = new FileHashCheckResult();
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // An empty or null file list returns true with zero counts. The leftover-file pass is
            // never reached, so nothing is deleted in that case.
            if (fileEntryCollection == null || fileEntryCollection.Count <= 0)
            {
                stopwatch.Stop();
                checkResult.SpendTime = stopwatch.Elapsed;
                return true;
            }
            List<FileHashCheckResultDetail> resultDetails = checkResult.Detail;

            int passCount = 0;
            int fixedCount = 0;
            int fixedFailCount = 0;
            int ignoreCount = 0;


            // Snapshot of every file under the base, recursively. Each manifest entry removes its
            // own path, so what remains afterwards is the set of unlisted files. A removal only
            // matches when Path.Combine produces the same spelling as Directory.GetFiles, apart
            // from letter case.
            HashSet<string> unFindAppsFilesHs = new HashSet<string>(Directory.GetFiles(basePath, "*", SearchOption.AllDirectories), StringComparer.OrdinalIgnoreCase);

            // Total is the number of files on disk before the pass, not the number of manifest
            // entries. Listed files that are absent from disk are not counted in it.
            int totalCount = unFindAppsFilesHs.Count;

            var ignoreExt = IgnoreExt;
            var ignoreFile = IgnoreFile;

            var baseFullPath = Path.GetFullPath(basePath);
            // The trailing separator keeps sibling folders that share the prefix out of bounds.
            // With base C:\App\, the path C:\AppData\x.dll does not match, although it would
            // against C:\App.
            if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFullPath += Path.DirectorySeparatorChar;
            }

            foreach (var fileEntry in fileEntryCollection)
            {
                var path = fileEntry.Path;

                var filePath = Path.Combine(basePath, path);
                // Removed before any check, so an entry that is then ignored or lies outside the
                // base is also never deleted by the leftover pass.
                unFindAppsFilesHs.Remove(filePath);

                var resultDetail = new FileHashCheckResultDetail(filePath);

                // An entry such as ..\other.dll resolves outside the base. It is recorded as
                // ignored and is neither downloaded nor overwritten.
                if (!IsUnderBaseDir(baseFullPath, filePath))
                {
                    resultDetail.Status = "IGNORE";
                    resultDetail.Message = "fix ignore path outside base dir:" + filePath;
                    ignoreCount++;
                    resultDetails.Add(resultDetail);
                    continue;
                }

                var ext = Path.GetExtension(filePath);
                if (ignoreExt.Contains(ext))
                {
                    resultDetail.Status = "IGNORE";
                    resultDetail.Message = "fix ignore ext:" + ext;
                    ignoreCount++;
                    resultDetails.Add(resultDetail);
                    continue;
                }
                if (ignoreFile.Contains(path))
                {
                    resultDetail.Status = "IGNORE";
                    resultDetail.Message = "fix ignore file:" + filePath;
                    ignoreCount++;
                    resultDetails.Add(resultDetail);
                    continue;
                }
                if (ignoreFunc != null && ignoreFunc(filePath))
                {
                    resultDetail.Status = "IGNORE";
                    resultDetail.Message = "fix ignore func file:" + filePath;
                    ignoreCount++;
                    resultDetails.Add(resultDetail);
                    continue;
                }
                // When the helper gives back an empty hash, the entry is recorded as ignored and
                // no repair is attempted.
                var oriMd5 = MD5Helper.GetMD5HashFromFile(filePath, true);
                if (string.IsNullOrEmpty(oriMd5))
                {
                    resultDetail.Status = "IGNORE";
                    resultDetail.Message = "fix oriMd5 is empty";
                    ignoreCount++;
                    resultDetails.Add(resultDetail);
                    continue;
                }
                var expectMd5 = fileEntry.MD5;
                // The comparison is ordinal and case-sensitive, so the manifest's MD5 text must
                // use the same letter case as the helper's output to count as a match.
                if (string.Equals(oriMd5, expectMd5))
                {
                    // Passing entries only raise passCount; their detail objects are not added, so
                    // Detail holds only entries that were not PASS.
                    resultDetail.Status = "PASS";
                    resultDetail.Message = "";
                    passCount++;
                    continue;
                }
                else
                {
                    // Backslashes become forward slashes for the URL, so bin\a.dll becomes
                    // bin/a.dll. This is appended to the base URL with no separator added, so the
                    // base URLs must end with a slash.
                    path = path.Replace(@"\", "/");
                    string errorMsg;
                    if (FixFile(filePath, cloudBaseUrl + path, cloudBaseUrlBak + path, expectMd5, out errorMsg))
                    {
                        resultDetail.Status = "REDOWNLOAD_PASS";
                        resultDetail.Message = "";
                        fixedCount++;
                        resultDetails.Add(resultDetail);
                    }
                    else
                    {
                        resultDetail.Status = "REDOWNLOAD_FAIL";
                        resultDetail.Message = errorMsg;
                        fixedFailCount++;
                        resultDetails.Add(resultDetail);
                    }
                    // Runs after every repair attempt, whether it succeeded or failed. It receives
                    // the shared result object, whose totals are only filled in after both passes.
                    if (afterFixed != null)
                    {
                        afterFixed(checkResult, filePath);
                    }
                }
            }
            int deletedCount = 0;
            int deletedFailCount = 0;
            // Everything still in the set is on disk but not in the manifest. Such files are
            // deleted unless an extension, file name or predicate rule keeps them.
            foreach (var remainfileItem in unFindAppsFilesHs)
            {
                var resultDetail = new FileHashCheckResultDetail(remainfileItem);
                resultDetails.Add(resultDetail);


                var ext = Path.GetExtension(remainfileItem);
                if (ignoreExt.Contains(ext))
                {
                    resultDetail.Status = "IGNORE";
                    resultDetail.Message = "delete ignore ext:" + ext;
                    ignoreCount++;
                    continue;
                }
                var fileName = Path.GetFileName(remainfileItem);
                // Matched on the bare file name here, so a FileManifest.xml in any subfolder is
                // kept.
                if (ignoreFile.Contains(fileName))
                {
                    resultDetail.Status = "IGNORE";
                    resultDetail.Message = "fix ignore file:" + remainfileItem;
                    ignoreCount++;
                    continue;
                }
                if (ignoreFunc != null && ignoreFunc(remainfileItem))
                {
                    resultDetail.Status = "IGNORE";
                    resultDetail.Message = "fix ignore func file:" + remainfileItem;
                    ignoreCount++;
                    continue;
                }

                string message;
                if (DeleteFileCore(remainfileItem, out message))
                {
                    resultDetail.Status = "DELETE";
                    resultDetail.Message = "";
                    deletedCount++;
                    continue;
                }
                else
                {
                    resultDetail.Status = "DELETE_FAIL";
                    resultDetail.Message = message;
                    deletedFailCount++;
                    continue;
                }
            }

            checkResult.PassCount = passCount;
            checkResult.FixedCount = fixedCount;
            checkResult.FixedFailCount = fixedFailCount;
            checkResult.IgnoreCount = ignoreCount;
            checkResult.DeletedCount = deletedCount;
            checkResult.DeletedFailCount = deletedFailCount;
            checkResult.Total = totalCount;
            stopwatch.Stop();
            checkResult.SpendTime = stopwatch.Elapsed;
            return true;
        }

        /// <summary>
        /// The check is a case-insensitive prefix test on the fully resolved path. Any exception
        /// from GetFullPath, such as invalid characters, counts as outside the base.
        /// </summary>
        private static bool IsUnderBaseDir(string baseFullPath, string filePath)
        {
            try
            {
                var fullPath = Path.GetFullPath(filePath);
                return fullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The current file is deleted before downloading, and a failed delete returns false with
        /// the delete error. With a blank primary URL it returns true right after the delete, so
        /// the entry is counted as fixed without any download. The backup URL is tried only after
        /// the primary download throws.
        /// </summary>
        private static bool FixFile(string filePath, string cloudFilePath, string cloudBakFilePath, string realMD5, out string errorMsg)
        {
            var delResult = DeleteFileCore(filePath, out errorMsg);
            if (!delResult)
            {
                return delResult;
            }
            if (string.IsNullOrWhiteSpace(cloudFilePath))
            {
                return true;
            }
            if (DownloadCore(cloudFilePath, filePath, realMD5, out errorMsg))
            {
                return true;
            }
            return DownloadCore(cloudBakFilePath, filePath, realMD5, out errorMsg);
        }

        /// <summary>
        /// A path that is neither a file nor a directory counts as success. File attributes are
        /// reset to Normal first so read-only files can be deleted. For a directory, the Users
        /// grant is attempted and its result ignored before the recursive delete.
        /// </summary>
        public static bool DeleteFileCore(string path, out string errorMsg)
        {
            errorMsg = null;
            if (File.Exists(path))
            {
                try
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                    return true;
                }
                catch (Exception ex)
                {
                    errorMsg = ex.Message;
                    return false;
                }
            }
            else if (Directory.Exists(path))
            {
                try
                {
                    DirFileAccessHelper.TryChangeDirAccessToUsers(path, out errorMsg);
                    Directory.Delete(path, true);
                    return true;
                }
                catch (Exception ex)
                {
                    errorMsg = ex.Message;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The MD5 check is requested only when realMD5 is not blank. Success here means that
        /// constructing the downloader and calling Start finished without an exception, and any
        /// exception text is returned in full.
        /// </summary>
        private static bool DownloadCore(string cloudFilePath, string targetPath, string realMD5, out string errorMsg)
        {
            try
            {
                bool checkCode;
                if (string.IsNullOrWhiteSpace(realMD5))
                {
                    checkCode = false;
                }
                else { checkCode = true; }
                var fileDownloader = new FileDownloader(cloudFilePath, null, targetPath, targetPath, realMD5, checkCode);
                fileDownloader.Start();
                errorMsg = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMsg = ex.ToString();
            }
            return false;
        }
    }
}
