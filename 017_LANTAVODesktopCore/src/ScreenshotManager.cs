/*
 * Runs an external ScreenshotTool.exe as a child process and returns what it prints. The tool is
 * looked for in a Shared folder beside the application, or else in the application folder, and
 * that choice is cached for the life of the process. StartScreenshot builds the command line,
 * quoting the session key and Base64-encoding the other text values. It reads the tool's whole
 * standard output, waits for the tool to exit and treats exit code 0 as success; fixReturnMessage
 * then narrows the output to one path. A missing tool produces a resource-based message instead of
 * an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace LANTAVO.Desktop.Core
{
    /// <summary>
    /// 通知桌面版截图
    /// </summary>
    public class ScreenshotManager
    {
        /// <summary>
        /// 截图工具名
        /// </summary>
        private const string SCREENSHOT_EXE = "ScreenshotTool.exe";

        /// <summary>
        /// 配置文件夹名
        /// </summary>
        private const string CONFIG_FOLDER = "Config";

        /// <summary>
        /// 存放截图工具文件夹名
        /// </summary>
        private const string SHARED_FOLDER = "Shared";

        /// <summary>
        /// 存放截图工具文件夹
        /// </summary>
        private static string _sharedFolder;
        private static string SharedFolder
        {
            get
            {
                // The folder is rechecked on each access until it is set. Once it is cached, later
                // changes on disk are not noticed.
                if (string.IsNullOrWhiteSpace(_sharedFolder))
                {
                    string baseFolder = AppDomain.CurrentDomain.BaseDirectory;

                    string sharedFolder = Path.Combine(baseFolder, SHARED_FOLDER);
                    if (Directory.Exists(sharedFolder))
                    {
                        _sharedFolder = sharedFolder;
                    }
                    else
                    {
                        _sharedFolder = baseFolder;
                    }
                }

                return _sharedFolder;
            }
        }        

        /// <summary>
        /// 调用截图工具
        /// </summary>
        /// <param name="returnMessage">返回信息，成功的话为图片路径</param>
        /// <param name="sessionKey">会话key，因为一台电脑可以登录多个企业，每个企业对应不同的会话key</param>
        /// <param name="sourceType">事件类型，从哪个事件来的截图信息，譬如：Whatsapp插件，填写"Whatsapp"</param>
        /// <param name="saveBasePath">截图文件保存路径</param>
        /// <param name="configFolder">配置文件夹</param>
        /// <param name="otherInfo">额外信息，如果有传值，则截图工具会显示“在此窗口截图”的额外信息</param>
        /// <param name="saveImageWay">图片保存方式</param>
        /// <returns></returns>
        public static bool StartScreenshot(out string returnMessage,string sessionKey = "scp_session",
            string sourceType = null, string saveBasePath = null, string configFolder = null
            ,string otherInfo = null,SaveImageWay saveImageWay= SaveImageWay.Clipboard)
        {
            // A blank key throws before any search for the tool. The default "scp_session" is the
            // key the parameterless PersistUserSession writes under.
            if (string.IsNullOrWhiteSpace(sessionKey)) throw new ArgumentNullException("sessionKey");
            //在程序目录下寻找截图工具
            string toolPath = Path.Combine(SharedFolder, SCREENSHOT_EXE);
            if (!File.Exists(toolPath)) 
            {
                var app = System.Windows.Application.Current;
                // TryFindResource returns null for a missing key, which the builder treats as
                // empty text, so the message then holds little more than the path.
                StringBuilder sb = new StringBuilder(app.TryFindResource("ProgramNotExist1") as string);
                sb.Append(toolPath);
                sb.AppendLine(app.TryFindResource("ProgramNotExist2") as string);
                sb.Append(app.TryFindResource("ProgramNotExist3") as string);
                returnMessage = sb.ToString(); return false; 
            }
            //拼接参数
            StringBuilder arg = new StringBuilder();
            arg.Append(" -SessionKey ");
            arg.Append(QuoteArgument(sessionKey));

            arg.Append(" -SaveBasePath ");
            // Base64 text contains no spaces or quotes, so these values stay single arguments
            // without quoting.
            arg.Append(LANTAVO.Common.Base64Helper.EncodeBase64(GetSaveBasePath(saveBasePath)));

            if(!string.IsNullOrWhiteSpace(saveBasePath))
            {
                arg.Append(" -SaveBasePath ");
                arg.Append(LANTAVO.Common.Base64Helper.EncodeBase64(saveBasePath));
            }

            if(!string.IsNullOrWhiteSpace(otherInfo))
            {
                arg.Append(" -ShowOtherInfo T -OtherInfoContent ");
                arg.Append(LANTAVO.Common.Base64Helper.EncodeBase64(otherInfo));
            }
            
            if (!string.IsNullOrWhiteSpace(sourceType))
            {
                arg.Append(" -SourceType ");
                arg.Append(LANTAVO.Common.Base64Helper.EncodeBase64(sourceType));
            }

            arg.Append(" -SaveImageWay ");
            // The enum is appended by its member name, for example "Clipboard" for the default.
            arg.Append(saveImageWay);

            //启动截图工具
            Process p = Process.Start(new ProcessStartInfo(toolPath, arg.ToString()) { UseShellExecute = false, RedirectStandardOutput = true });
            StreamReader reader = p.StandardOutput;
            // Standard output is read to the end before WaitForExit, so the child cannot block on
            // a full pipe while this thread waits for it to exit.
            returnMessage = reader.ReadToEnd();

            p.WaitForExit();

            if (p.ExitCode == 0)
            {
                returnMessage = fixReturnMessage(returnMessage);
                return true;
            }

            // On a non-zero exit code, returnMessage keeps the tool's raw output.
            return false;
        }

        /// <summary>
        /// 将参数加上引号并转义，作为单个命令行参数传递
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Follows the Windows argument rules, where backslashes are literal unless they come
            // before a quote. Before a quote they are doubled and one more is added to escape the
            // quote, and trailing backslashes are doubled before the closing quote. For example,
            // a\"b becomes "a\\\"b" and C:\dir\ becomes "C:\dir\\".
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\') { backslashes++; continue; }
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// 修正返回信息
        /// </summary>
        /// <param name="returnMessage"></param>
        /// <returns></returns>
        private static string fixReturnMessage(string returnMessage)
        {
            //当returnMessage为空，或者returnMessage不包含换行符时，则返回该returnMessage信息
            if (string.IsNullOrWhiteSpace(returnMessage) || returnMessage.IndexOf(Environment.NewLine) < 0)
                return returnMessage;

            //否则以换行符为分隔符对returnMessage进行切割，并判断切割后的路径信息是否存在于本地，
            //若存在则直接将信息返回，否则继续切割并处理
            var strArray = returnMessage.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            // One non-empty piece means the output was a single path plus line breaks, so
            // "C:\a.png\r\n" gives "C:\a.png". The blank check above keeps this array from being
            // empty.
            if (strArray.Length < 2) return strArray[0];

            foreach (var path in strArray)
            {
                // With several lines, the first one that names an existing file wins. If none
                // does, the full output is returned unchanged.
                if (File.Exists(path)) return path;
            }

            return returnMessage;
        }

        /// <summary>
        /// 获取保存截图图片的路径
        /// </summary>
        /// <param name="saveBasePath">保存路径</param>
        /// <returns></returns>
        private static string GetSaveBasePath(string saveBasePath)
        {
            // A blank path resolves to a Screenshot folder inside a subfolder of the user's
            // temporary directory.
            if (string.IsNullOrWhiteSpace(saveBasePath))
                return Path.Combine(Path.GetTempPath(), "SCP", "Screenshot");
            else
                return saveBasePath;
        }
                
    }
}
