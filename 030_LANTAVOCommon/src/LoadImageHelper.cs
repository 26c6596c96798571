/*
 * Downloads images from URIs asynchronously and reports through a callback: as a new temporary
 * file path, as a frozen in-memory BitmapImage, or as a cached ad file. The temp folders under the
 * user's temp path are created on first use and remembered in static fields. The ad path names
 * each file from an MD5 of the URI plus the ad id, so a later call reuses an existing non-empty
 * file. It also counts failures per URI in a shared static map and refuses a URI once its count
 * passes three. Callbacks run from WebClient's completed events with either a result or an
 * exception.
 */
using SCP.Encryption;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Windows.Media.Imaging;

namespace LANTAVO.Common
{
    public class LoadImageHelper
    {
        private static readonly Dictionary<string, List<Action<string, Exception>>> _downloadQueue = new Dictionary<string, List<Action<string, Exception>>>();
        private static readonly object _lockObj = new object();

        private static string _tmpSavePath;

        /// <summary>
        /// The folder %TEMP%\SCP\UriImage is created on first access. The path is cached only after
        /// the directory exists, so later reads skip the file-system checks.
        /// </summary>
        private static string TmpSavePath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_tmpSavePath))
                {
                    string path = Path.Combine(Path.GetTempPath(), "SCP", "UriImage");
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    _tmpSavePath = path;
                }

                    return _tmpSavePath;
            }
        }

        private static string _tmpSaveAdPath;


        /// <summary>
        /// Failure count per ad URI, starting at 0 on the first request. Nothing in this class
        /// lowers a count, so a URI refused once stays refused for the life of the process.
        /// </summary>
        public static Dictionary<string, int> _undownloadTmpsMap = new Dictionary<string, int>();


        private static string TmpSaveAdPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_tmpSaveAdPath))
                {
                    string path = Path.Combine(Path.GetTempPath(), "SCP", "AdUriImage");
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    _tmpSaveAdPath = path;

                }
                return _tmpSaveAdPath;
            }

        }

        /// <summary>
        /// 加載uri的圖片 為臨時文件
        /// </summary>
        /// <param name="uri"></param>
        public static void LoadUriImageByTempFile(string uri, Action<string, Exception> callback)
        {
            LoadUriImageByTempFile(uri, callback, false);
        }

        public static void LoadUriImageByTempFile(string uri, Action<string, Exception> callback, bool isForceDownload)
        {
            // A blank URI returns without invoking the callback at all.
            if (string.IsNullOrWhiteSpace(uri)) return;

            using (WebClient Client = new WebClient())
            {
                DateTime now = DateTime.Now;
                // The name comes from the tick count plus a new GUID, so each call downloads to a
                // new file and nothing is reused.
                string filePath = Path.Combine(TmpSavePath, "image_" + now.Ticks.ToString(CultureInfo.InvariantCulture) + "_" + Guid.NewGuid().ToString("N"));
                Client.DownloadFileCompleted += (ss, ee) =>
                {
                    // A cancelled download invokes neither branch, so the callback is never
                    // called.
                    if (ee.Cancelled) return;
                    var error = ee.Error;

                    if (error != null)
                    {
                        callback?.Invoke(null, error);
                        return;
                    }

                    // error is null at this point, so success is reported as (path, null).
                    callback?.Invoke(filePath, error);
                };

                Client.DownloadFileAsync(new Uri(uri), filePath);
            }

        }

        public static void LoadUriImageByMemory(string uri, Action<BitmapImage, Exception> callback)
        {
            if (string.IsNullOrWhiteSpace(uri)) return;

            using (WebClient Client = new WebClient())
            {
                Client.DownloadDataCompleted += (ss, ee) =>
                {

                    if (ee.Cancelled) return;
                    var error = ee.Error;

                    if (error != null)
                    {
                        callback?.Invoke(null, error);
                        return;
                    }

                    BitmapImage image;
                    try
                    {
                        // Decoding failures of the downloaded bytes are passed to the callback
                        // instead of escaping from the event handler.
                        image = LoadImage(ee.Result);
                    }
                    catch (Exception ex)
                    {
                        callback?.Invoke(null, ex);
                        return;
                    }
                    callback?.Invoke(image, error);
                };

                Client.DownloadDataAsync(new Uri(uri));
            }
        }


        private static BitmapImage LoadImage(byte[] imageData)
        {
            // Null or empty data returns null, which the caller reports as a null image with no
            // error.
            if (imageData == null || imageData.Length == 0) return null;
            var image = new BitmapImage();
            using (var mem = new MemoryStream(imageData))
            {
                mem.Position = 0;
                image.BeginInit();
                image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                // OnLoad reads the whole stream during EndInit, so the MemoryStream can be
                // disposed right after. Freeze then lets the image be used from other threads.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = null;
                image.StreamSource = mem;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }



        public static void LoadAdUriImageByTempFiles(string uri, string adId, Action<string, Exception> callback, bool isForceDownload)
        {
            if (string.IsNullOrWhiteSpace(uri)) return;

            if (_undownloadTmpsMap.ContainsKey(uri))
            {
                // A URI is refused only when its count exceeds 3. Counts 0 to 3 still try, so
                // after four recorded failures the next call gets this error without a download.
                if (_undownloadTmpsMap[uri] > 3)
                {
                    callback?.Invoke(null, new Exception($"錯誤次數已超過{_undownloadTmpsMap[uri]}次"));
                    return;
                }
            }
            else
            {
                _undownloadTmpsMap[uri] = 0;
            }

            // The same URI and ad id always map to the same file name, which is what lets a
            // finished download be reused.
            string filePath = Path.Combine(TmpSaveAdPath, "image_" + MD5Helper.GetMD5HashFromString(uri) + "_" + adId);

            if (!File.Exists(filePath))
            {
                try
                {

                    using (WebClient Client = new WebClient())
                    {
                        Client.Headers.Add(HttpRequestHeader.UserAgent, "Mozilla/5.0 (Windows NT 10.0; Win64; x64)");
                        Client.Headers.Add(HttpRequestHeader.Accept, "*/*");
                        Client.DownloadFileCompleted += (ss, ee) =>
                        {
                            if (ee.Cancelled) return;
                            var error = ee.Error;
                            if (error != null)
                            {
                                _undownloadTmpsMap[uri]++;
                                callback?.Invoke(null, error);
                                return;
                            }
                            try
                            {
                                FileInfo fileInf = new FileInfo(filePath);
                                // A zero-length file counts as a failure. It is deleted so the
                                // next call downloads again instead of reusing it.
                                if (fileInf.Length <= 0)
                                {
                                    _undownloadTmpsMap[uri]++;
                                    try
                                    {
                                        File.Delete(filePath);
                                    }
                                    catch (Exception)
                                    {
                                        callback?.Invoke(null, new Exception("刪除檔案錯誤1:" + filePath));
                                        return;
                                    }
                                    callback?.Invoke(null, new Exception("File size is zero1"));
                                    return;
                                }

                            }
                            catch (Exception ex)
                            {
                                _undownloadTmpsMap[uri]++;
                                callback?.Invoke(null, ex);
                                return;
                            }


                            callback?.Invoke(filePath, error);
                        };

                        Client.DownloadFileAsync(new Uri(uri), filePath);

                    }

                }

                catch (Exception ex)
                {
                    // Synchronous errors, such as the Uri constructor rejecting the string, are
                    // counted like download failures.
                    _undownloadTmpsMap[uri]++;
                    callback?.Invoke(null, ex);
                }
            }
            else
            {
                // A non-empty existing file is returned at once with no network call. An empty one
                // is deleted and reported as an error, and only the next call downloads again.
                FileInfo fileInf = new FileInfo(filePath);
                if (fileInf.Length > 0)
                {
                    callback?.Invoke(filePath, null);
                    return;
                }
                _undownloadTmpsMap[uri]++;
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception)
                {
                    callback?.Invoke(null, new Exception("刪除檔案錯誤2:" + filePath));
                    return;
                }
                callback?.Invoke(null, new Exception("File size is zero2"));
                return;
            }
        }
    }
}
