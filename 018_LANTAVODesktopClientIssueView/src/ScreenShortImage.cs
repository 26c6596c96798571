/*
 * Holds one settable image file name and defines nothing else.
 */
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Forms;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;

namespace LANTAVO.Desktop.Client.IssueView
{
    /// <summary>
    /// 图片相关共通处理类
    /// </summary>
    public class ScreenShortImage
    {
        public string ImgFileName { get; set; }
    }
}
