/*
 * Code-behind for a thumbnail control that shows a local image file and offers a remove button.
 * The path is copied into an AttachmentContext that serves as the DataContext, so the XAML binds
 * to the context rather than to this control. Hovering loads the remove icon from an embedded
 * resource and leaving clears it again. Clicking that icon raises RemoveButtonMouseDownEvent,
 * while clicking the image hands the file to the shell to open.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Diagnostics;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// AttachmentImage.xaml 的互动逻辑
    /// </summary>
    public partial class AttachmentImage : UserControl
    {
        private string _imgSource;

        /// <summary>
        /// The setter keeps the field and the bound context in step; writing only the field would
        /// leave the displayed image unchanged.
        /// </summary>
        public string ImgSource
        {
            get { return _imgSource; }
            set
            {
                _imgSource = value;
                _attachmentContext.ImgSource = this._imgSource;
            }
        }

        public AttachmentContext _attachmentContext = new AttachmentContext();

        /// <param name="imgSource">本机档案真实路径，不是URl路径</param>
        public AttachmentImage(string imgSource)
        {
            this.InitializeComponent();
            this._imgSource = imgSource;
            this._attachmentContext.ImgSource = this._imgSource;
            this.DataContext = _attachmentContext;
            
        }

        /// <summary>
        /// Reads the named manifest resource from this assembly into a BitmapImage. Any exception
        /// while loading, for example when the name matches no resource, makes it return null
        /// instead.
        /// </summary>
        public BitmapImage EmbeddedResourceToBitmapImage(string embeddedResource)
        {
            BitmapImage bitmapImage = null;
            try
            {
                bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource);
                bitmapImage.EndInit();
            }
            catch
            {
                bitmapImage = null;
            }

            return bitmapImage;

        }

        #region Events

        public event EventHandler RemoveButtonMouseDownEvent;
        #endregion Events

        private void btnRemove_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (RemoveButtonMouseDownEvent != null)
            {
                RemoveButtonMouseDownEvent(this, e);
            }
        }


        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
            Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = this.ImgSource;
            p.StartInfo.Arguments = "rundl132.exe C://WINDOWS//system32//shimgvw.dll,ImageView_Fullscreen";
            // With shell execution on, the file path itself is opened by whatever program the
            // system associates with its file type.
            p.StartInfo.UseShellExecute = true;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            try
            {
                p.Start();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // The file is missing or no program is registered for it; nothing is opened.
            }
            
            
            
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            this.btnRemove.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Components.Core.Resources.deleteImage.png");
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            // Clearing the source hides the remove icon until the pointer enters again.
            this.btnRemove.Source = null;
        }



        
    }
}
