/*
 * Downloads files over HTTP and checks URL syntax. HttpDownload fetches synchronously into a
 * folder, staging the body in a temporary subfolder first. WebClientDownload asks the user where
 * to save, starts an asynchronous download and reports the outcome in a message box; on success it
 * opens Explorer on the file. IsUrl applies a regular expression, and download failures are logged
 * under the Mall category with texts from application resources.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.ComponentModel;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
namespace LANTAVO.Desktop.Client.TelbeRa
{
    public class FileHelper
    {
        private const string LOG_NAME = "Mall";
        /// <summary>
        /// Returns false and logs on any failure instead of throwing. The body goes to
        /// dir\zentelixTemp\down.temp and is renamed only after it is fully read, so a partial file
        /// never carries the final name.
        /// </summary>
        public static Boolean HttpDownload(String url, String dir)
        {
            FileStream fs = null;
            HttpWebResponse httpWebResponse = null;
            try
            {
                string tempPath = dir + @"\zentelixTemp";
                Directory.CreateDirectory(tempPath);  //创建临时文件目录
                string tempFile = tempPath + @"\down.temp"; //临时文件
                string filename = Path.Combine(dir ,Path.GetFileName(url));
                // The old temp file is deleted first because the stream below opens in Append mode
                // and would otherwise add to bytes left by an earlier attempt.
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);    //存在则删除
                }

                fs = new FileStream(tempFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
                httpWebResponse = webRequest.GetResponse() as HttpWebResponse;
                Stream responseStream = httpWebResponse.GetResponseStream();
                byte[] bArr = new byte[1024];
                // Copies in 1 KB chunks until Read returns 0, which marks the end of the response
                // body.
                int size = responseStream.Read(bArr, 0, bArr.Length);
                while (size > 0)
                {
                    fs.Write(bArr, 0, size);
                    size = responseStream.Read(bArr, 0, bArr.Length);
                }
                fs.Close();
                responseStream.Close();
                // File.Move throws if dir already holds a file with that name. The catch then
                // returns false and leaves the temp folder, which the next call reuses after
                // deleting down.temp.
                File.Move(tempFile, filename); //下载完成之前，文件都是临时文件，因此需要下载完成后改名
                Directory.Delete(tempPath,true);   //删除临时文件大目录
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, System.Windows.Application.Current.TryFindResource("DownloadContractERROR") as string, ex);
                WebException webEx = ex as WebException;
                // When GetResponse throws for an HTTP error status, httpWebResponse is still null,
                // so the response carried by the WebException is closed here instead.
                if (webEx != null && webEx.Response != null)
                {
                    webEx.Response.Close();
                }
                return false;
            }
            finally
            {
                // On success the stream and response were already closed; closing them again here
                // does nothing.
                if (fs != null)
                {
                    fs.Close();
                }
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
            }
        }

        public static void WebClientDownload(String url)
        {
            WebClient webClient = new WebClient();
            bool webdispose = false;
            string localFilePath = string.Empty;    //下载到硬盘的文件位置
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = Path.GetExtension(url);//默认文件类型
            saveFileDialog.FileName = Path.GetFileName(url);//文件名
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                localFilePath = saveFileDialog.FileName;
            }
            else
            {
                return;
            }

            if (File.Exists(localFilePath))
            {
                File.Delete(localFilePath);    //存在则删除
            }

            try
            {
                // The completion handler disposes the client itself and sets webdispose, which the
                // finally block checks before calling Dispose.
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler((o,ee)=>{

                    webClient.Dispose();
                    webdispose = true;
                    if (!ee.Cancelled && ee.Error == null)
                    {
                        ScpMessageBox.Show(System.Windows.Application.Current.TryFindResource("DownloadSuccess") as string, MessageBoxImage.Asterisk);
                        // The /select, argument makes Explorer open the containing folder with the
                        // saved file highlighted.
                        Process.Start("explorer.exe", "/select," + localFilePath);
                    }
                    else
                    {
                        ScpMessageBox.Show(System.Windows.Application.Current.TryFindResource("DownloadFailed") as string + ee.Error.Message, MessageBoxImage.Asterisk);
                        LogHelper.ExceptionLog(LOG_NAME, System.Windows.Application.Current.TryFindResource("DownloadERROR") as string + url , ee.Error);
                    }
                    
                });
                // Returns as soon as the download is started; the outcome is reported from the
                // completion handler. The catch only covers errors raised while starting, such as
                // a malformed URL rejected by new Uri.
                webClient.DownloadFileAsync(new Uri(url), localFilePath);

            }
            catch (Exception ex)
            {
                ScpMessageBox.Show(System.Windows.Application.Current.TryFindResource("DownloadFailed") as string + ex.Message, MessageBoxImage.Asterisk);
                LogHelper.ExceptionLog(LOG_NAME, System.Windows.Application.Current.TryFindResource("DownloadERROR") as string + url , ex);
            }finally{
                if (!webdispose)
                {
                    webClient.Dispose();    
                }
                               
            }
        }
        /// <summary>
        /// 判断URL是否合法
        /// </summary>
        /// <param name="str">待判断的字符串</param>
        /// <returns></returns>
        public static Boolean IsUrl(String str)
        {
            try
            {
                String regex = @"^http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?$";
                return Regex.IsMatch(str.Trim(), regex);
            }
            catch (Exception ex)
            {
                // A null str throws on Trim and ends up here, so the result is false.
                return false;
            }
        }
    }

}
