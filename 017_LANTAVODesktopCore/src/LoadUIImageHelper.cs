using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using LoadImageHelper = LANTAVO.Common.LoadImageHelper;

namespace LANTAVO.Desktop.Core
{
    /// <summary>
    /// Every public loader checks image and uri, defaults the dispatcher to the image's own, and
    /// sets image.Source on that dispatcher when the work finishes on another thread.
    /// </summary>
    public static class LoadUIImageHelper
    {
        private const string LOG_NAME = "LoadUIImageHelper";
        private static IShellConfigService _shellConfigSrv;

        private static IShellConfigService ShellConfigSrv
        {
            // Created on first use and never replaced; Read() is called again on every load, so
            // the async switch is checked per call.
            get { return _shellConfigSrv ?? (_shellConfigSrv = new ShellConfigService()); }
        }


        /// <summary>
        /// Load a uri image by memory.
        /// </summary>
        /// <param name="image">The target image UI ojbect which used to bind page UI.</param>
        /// <param name="uri">The target image uri url. e.g. xx/demo.jpg.</param>
        /// <param name="dispatcher">The dispatcher binds the current UI control.</param>
        /// <param name="logName">write log name</param>
        public static void LoadImageByMemory(Image image, string uri, Dispatcher dispatcher,
            string logName = LOG_NAME)
        {
            LoadImageByMemory(image, uri, dispatcher, null, logName);
        }

        /// <summary>
        /// Load a uri image by memory.
        /// </summary>
        /// <param name="image">The target image UI ojbect which used to bind page UI.</param>
        /// <param name="uri">The target image uri url. e.g. xx/demo.jpg.</param>
        /// <param name="dispatcher">The dispatcher binds the current UI control.</param>
        /// <param name="loadedCallback">Image loaded callback method.</param>
        /// <param name="logName">write log name</param>
        public static void LoadImageByMemory(Image image, string uri, Dispatcher dispatcher,
            Action loadedCallback = null, string logName = LOG_NAME)

        {
            // A null dispatcher falls back to image.Dispatcher below, so only image and uri are
            // required.
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            if (string.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentNullException("uri");
            }

            if (dispatcher == null)
            {
                dispatcher = image.Dispatcher;
            }

            // Either config switch forces the background download; the direct path below runs only
            // when both are off.
            if (ShellConfigSrv.Read().AsyncLoadImageMode || SystemConfigManager.Instance.SystemConfig.AsyncLoadImageMode)
            {
                AsyncLoadImageByMemory(image, uri, dispatcher, loadedCallback, logName);
                return;
            }

            try
            {
                // A malformed uri throws here and falls through to the background download. For a
                // remote uri WPF may still be downloading when loadedCallback runs.
                image.Source = new BitmapImage(new Uri(uri));

                if (loadedCallback != null)
                {
                    loadedCallback();
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, string.Format("Load uri image error:{0}", uri), ex);
                // The background path is the fallback, so loadedCallback can still run later, once
                // that download succeeds.
                AsyncLoadImageByMemory(image, uri, dispatcher, loadedCallback, logName);
            }
        }

        private static void AsyncLoadImageByMemory(Image image, string uri, Dispatcher dispatcher,
            Action loadedCallback = null,
            string logName = LOG_NAME)
        {
            // The completion handler may run off the UI thread, and image belongs to its
            // dispatcher, hence the Invoke. On error only a log entry is written and
            // loadedCallback never runs.
            LoadImageHelper.LoadUriImageByMemory(uri, (img, error) =>
            {
                if (error != null)
                {
                    LogHelper.ExceptionLog(logName, string.Format("download url error:{0}", uri), error);
                }
                else
                {
                    // Invoke blocks the handler's thread until the UI thread has set the source
                    // and run the callback.
                    dispatcher.Invoke(new Action(() =>
                    {
                        image.Source = img;
                        if (loadedCallback != null)
                        {
                            loadedCallback();
                        }
                    }));
                }
            });
        }


        /// <summary>
        /// Load a uri image by temp file.
        /// </summary>
        /// <param name="image">The target image UI ojbect which used to bind page UI.</param>
        /// <param name="uri">The target image uri url. e.g. xx/demo.jpg.</param>
        /// <param name="dispatcher">The dispatcher binds the current UI control.</param>
        /// <param name="logName">write log name</param>
        /// <param name="isForceDownload">If need download image when uri is unchanged</param>
        public static void LoadImageByTempFile(Image image, string uri, Dispatcher dispatcher = null,
            string logName = LOG_NAME, bool isForceDownload = false)
        {
            LoadImageByTempFile(image, uri, dispatcher, null, logName, isForceDownload);
        }


        /// <summary>
        /// Load a uri image by temp file.
        /// </summary>
        /// <param name="image">The target image UI ojbect which used to bind page UI.</param>
        /// <param name="uri">The target image uri url. e.g. xx/demo.jpg.</param>
        /// <param name="dispatcher">The dispatcher binds the current UI control.</param>
        /// <param name="loadedCallback">Image loaded callback method.</param>
        /// <param name="logName">write log name</param>
        /// <param name="isForceDownload">If need download image when uri is unchanged</param>
        public static void LoadImageByTempFile(Image image, string uri, Dispatcher dispatcher = null,
            Action loadedCallback = null,
            string logName = LOG_NAME, bool isForceDownload = false)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            if (string.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentNullException("url");
            }

            if (dispatcher == null)
            {
                dispatcher = image.Dispatcher;
            }

            // isForceDownload has no effect on the direct path below; it only reaches the
            // background download.
            if (ShellConfigSrv.Read().AsyncLoadImageMode || SystemConfigManager.Instance.SystemConfig.AsyncLoadImageMode)
            {
                AsyncLoadImageByTempFile(image, uri, dispatcher, loadedCallback, logName, isForceDownload);
                return;
            }

            try
            {
                image.Source = new BitmapImage(new Uri(uri));

                if (loadedCallback != null)
                {
                    loadedCallback();
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, string.Format("Load uri image error:{0}", uri), ex);
                AsyncLoadImageByTempFile(image, uri, dispatcher, loadedCallback, logName, isForceDownload);
            }
        }

        private static void AsyncLoadImageByTempFile(Image image, string uri, Dispatcher dispatcher = null,
            Action loadedCallback = null,
            string logName = LOG_NAME, bool isForceDownload = false)
        {
            // Per the parameter doc, isForceDownload makes the helper download again even when the
            // uri is unchanged. The handler receives a local file path, not an image.
            LoadImageHelper.LoadUriImageByTempFile(uri, (imgFileName, error) =>
            {
                if (error != null)
                {
                    LogHelper.ExceptionLog(logName, string.Format("download url error:{0}", uri), error);
                }
                else
                {
                    dispatcher.Invoke(new Action(() =>
                    {
                        image.Source = new BitmapImage(new Uri(imgFileName));
                        if (loadedCallback != null)
                        {
                            loadedCallback();
                        }
                    }));
                }
            }, isForceDownload);
        }

        /// <summary>
        /// Load ad uri image by tempfile.
        /// </summary>
        /// <param name="image">The target image UI ojbect which used to bind page UI.</param>
        /// <param name="uri">The target image uri url. e.g. xx/demo.jpg.</param>
        /// <param name="adId">Ad id.</param>
        /// <param name="dispatcher">The dispatcher binds the current UI control.</param>
        /// <param name="loadedCallback">Image loaded callback method.</param>
        /// <param name="logName">write log name</param>
        /// <param name="isForceDownload">If need download image when uri is unchanged</param>
        public static void LoadAdUriImageByTempFile(Image image, string uri, string adId = "",
            Dispatcher dispatcher = null, Action loadedCallback = null,
            string logName = LOG_NAME, bool isForceDownload = false)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            if (string.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentNullException("url");
            }

            if (dispatcher == null)
            {
                dispatcher = image.Dispatcher;
            }

            // The try covers only starting the download; exceptions inside the handler below never
            // reach the catch.
            try
            {
                LoadImageHelper.LoadAdUriImageByTempFiles(uri, adId,
                    (imgFileName, error) =>
                    {
                        if (error != null)
                        {
                            LogHelper.ExceptionLog(logName, string.Format("download ad url error:{0}", uri), error);

                            // An error whose message contains this text ends the load with an
                            // empty image and runs loadedCallback once; any other error starts the
                            // whole load again with the same arguments.
                            if (error.Message.Contains("錯誤次數已超過"))
                            {
                                dispatcher.Invoke(new Action(() =>
                                {
                                    // Set to null not to show no-pic image if user has not set image uri.
                                    image.Source = null;
                                    if (loadedCallback != null)
                                    {
                                        loadedCallback();
                                    }
                                }));
                                return;
                            }

                            // The retry goes through the public method, so it repeats the argument
                            // checks and starts a new download.
                            LoadAdUriImageByTempFile(image, uri, adId, dispatcher, loadedCallback, logName,
                                isForceDownload);
                        }
                        else
                        {
                            dispatcher.Invoke(new Action(() =>
                            {
                                try
                                {
                                    // Load image by stream to avoid image file locked.
                                    BitmapImage bitmapImage = new BitmapImage();
                                    using (var stream = new System.IO.FileStream(imgFileName,
                                        System.IO.FileMode.Open,
                                        System.IO.FileAccess.Read, System.IO.FileShare.Read))
                                    {
                                        bitmapImage.BeginInit();
                                        // OnLoad decodes the whole stream inside EndInit, so the
                                        // stream can be closed right after and the temp file is
                                        // not left locked.
                                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                                        bitmapImage.StreamSource = stream;
                                        bitmapImage.EndInit();
                                        // Freezing makes the bitmap read-only and usable from any
                                        // thread.
                                        bitmapImage.Freeze();
                                    }

                                    image.Source = bitmapImage;
                                }
                                catch
                                {
                                    // If the stream route throws, the same file is tried once
                                    // through UriSource; if that throws too, the whole load starts
                                    // again.
                                    try
                                    {
                                        // Load image by stream error, load image by uri again.
                                        BitmapImage bitmapImage = new BitmapImage();
                                        bitmapImage.BeginInit();
                                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                                        bitmapImage.UriSource = new Uri(imgFileName);
                                        bitmapImage.EndInit();
                                        bitmapImage.Freeze();

                                        image.Source = bitmapImage;
                                    }
                                    catch
                                    {
                                        LogHelper.ExceptionLog(logName, string.Format("show ad url error:{0}", uri),
                                            error);
                                        LoadAdUriImageByTempFile(image, uri, "", dispatcher, loadedCallback, logName,
                                            isForceDownload);
                                    }
                                }

                                // Runs after either decode path, including after a nested reload
                                // has been started.
                                if (loadedCallback != null)
                                {
                                    loadedCallback();
                                }
                            }));
                        }
                    }, isForceDownload);
            }
            catch (Exception ex)
            {
                // Only reached if starting the download throws; the image then loads straight from
                // the remote uri on the calling thread.
                LogHelper.ExceptionLog(LOG_NAME, string.Format("get tmp ad image error:{0}", uri), ex);
                image.Source = new BitmapImage(new Uri(uri));

                if (loadedCallback != null)
                {
                    loadedCallback();
                }
            }
        }
    }
}
