/*
 * Shows one issue attachment by its file name and opens it on double-click. Image files go to an
 * in-app viewer window that loads them from the issue API, with the current user's access token in
 * the query string. Every other file's download URL is handed to the shell to open. Both branches
 * read AttachmentFile.FileId, so the property must be set before a double-click, as the second
 * constructor does.
 */
using LANTAVO.Desktop.RestfulService.Issue;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// 附件资料控件
    /// </summary>
    public partial class AttachmentControl : UserControl
    {
        #region 构造方法

        public AttachmentControl()
        {
            this.InitializeComponent();
        }

        public AttachmentControl(IssueAttachmentFile issueAttachmentFile)
            : this()
        {
            this.AttachmentFile = issueAttachmentFile;
            this.attachName.Text = issueAttachmentFile.FileName;
            this.attachName.ToolTip = issueAttachmentFile.FileName;
        }
        #endregion

        /// <summary>
        /// 附件资料
        /// </summary>
        public IssueAttachmentFile AttachmentFile { get; set; }

        #region 控件方法

        private void attachment_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            // Only the second click of a double-click acts; single clicks fall through and do
            // nothing.
            if ( e.ClickCount == 2 )//双击
            {
                //文件后缀
                var extentsion = System.IO.Path.GetExtension( attachName.Text );
                // The extension comes from the displayed name, not from the file object.
                // List.Contains compares case-sensitively, so "photo.JPG" yields ".JPG", misses
                // this list and takes the download branch.
                var pictureExtsionList = new List<string>()
                {
                    ".jpg",
                    ".jpeg",
                    ".png",
                    ".bmp",
                    ".gif"
                };
                if ( pictureExtsionList.Contains( extentsion ) )//是图片
                {
                    ImageViewWindow imgWindow = new ImageViewWindow();
                    imgWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                    var imageUrl = string.Format( "{0}/api/issues/attach/{1}?token={2}",
                        ApplicationParameter.EsCloudIssueApi,
                        AttachmentFile.FileId, ChatConst.CurrentUser.AccessToken );
                    imgWindow.ImageUrl = imageUrl;
                    // Making this control's window the owner keeps the viewer above that window
                    // and closes the viewer together with it.
                    imgWindow.Owner = Window.GetWindow( this );
                    imgWindow.Show();
                }
                else//直接下载
                {
                    var downUrl = string.Format( "{0}/api/issues/attach/{1}/download",
                        ApplicationParameter.EsCloudIssueApi,
                        AttachmentFile.FileId );
                    System.Diagnostics.Process.Start( downUrl );
                }
            }
        }

        #endregion

    }
}
