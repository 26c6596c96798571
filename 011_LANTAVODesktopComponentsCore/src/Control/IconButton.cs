/*
 * A Button subclass that adds brushes for the pressed and mouse-over states, an icon, a text, a
 * category number and a URL as dependency properties. When created through the parameterized
 * constructor, it fills Icon on each Loaded event: it first looks in the local image folder, and
 * if the file is not there it downloads it to that place and sets Icon on the UI thread once the
 * download completes. If the local lookup throws, an embedded image is used instead. With the
 * parameterless constructor _imgId stays empty, so Icon comes only from XAML or code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Net;
using System.Windows.Threading;
using System.IO;
using System.Reflection;

// 在 IconButton 小写需要在 xaml 的顶部增加 :components="clr-namespace:SCP.Desktop.Components.Core.Control;assembly=SCP.Desktop.Components.Core"
// 在xaml中使用  <components:IconButton >  
using LANTAVO.Desktop.Core.Services.Folder;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public class IconButton : Button
    {

        /// <summary>
        /// Each brush property has a default through PropertyMetadata, which applies wherever XAML
        /// or styles leave it unset.
        /// </summary>
        public static readonly DependencyProperty PressedBackgroundProperty = DependencyProperty.Register("PressedBackground", typeof(Brush), typeof(IconButton),
            new PropertyMetadata(Brushes.DarkBlue));
        public Brush PressedBackground
        {
            get { return (Brush)GetValue(PressedBackgroundProperty); }
            set { SetValue(PressedBackgroundProperty, value); }
        }

        public static readonly DependencyProperty PressedForegroundProperty = DependencyProperty.Register("PressedForeground", typeof(Brush), typeof(IconButton),
            new PropertyMetadata(Brushes.White));
        public Brush PressedForeground
        {
            get { return (Brush)GetValue(PressedForegroundProperty); }
            set { SetValue(PressedForegroundProperty, value); }
        }

        public static readonly DependencyProperty MouseOverBackgroundProperty = DependencyProperty.Register("MouseOverBackground", typeof(Brush), typeof(IconButton),
            new PropertyMetadata(Brushes.RoyalBlue));
        public Brush MouseOverBackground
        {
            get { return (Brush)GetValue(MouseOverBackgroundProperty); }
            set { SetValue(MouseOverBackgroundProperty, value); }
        }

        public static readonly DependencyProperty MouseOverForegroundProperty = DependencyProperty.Register("MouseOverForeground", typeof(Brush), typeof(IconButton),
            new PropertyMetadata(Brushes.White));
        public Brush MouseOverForeground
        {
            get { return (Brush)GetValue(MouseOverForegroundProperty); }
            set { SetValue(MouseOverForegroundProperty, value); }
        }

        /// <summary>
        /// No default, so Icon is null until it is set or the Loaded handler loads an image.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(IconButton));
        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(IconButton)
            , new PropertyMetadata(""));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Category and Url are only stored here; nothing in this class reads them.
        /// </summary>
        public static readonly DependencyProperty CategoryProperty = DependencyProperty.Register("Category", typeof(int), typeof(IconButton),
            new PropertyMetadata(0));
        public int Category
        {
            get { return (int)GetValue(CategoryProperty); }
            set { SetValue(CategoryProperty, value); }
        }

        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register("Url", typeof(string), typeof(IconButton),
            new PropertyMetadata(""));
        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        public IconButton()
        {
            // Loaded can fire again each time the button re-enters the visual tree, and every time
            // the icon lookup runs again.
            this.Loaded += new RoutedEventHandler(IconButton_Loaded);
        }

        /// <summary>
        /// Chaining to this() is what attaches the Loaded handler; the icon is not loaded here but
        /// later, on Loaded.
        /// </summary>
        public IconButton(string imgId, string text, string baseUrl, int category = 0, string url = "") : this()
        {
            Text = text;
            Category = category;
            Url = url;
            _imgId = imgId;
            _baseUrl = baseUrl;
        }

        public BitmapImage EmbeddedResourceToBitmapImage(string embeddedResource)
        {
            BitmapImage bitmapImage = null;

            try
            {
                bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // If no resource has that name the stream is null, EndInit throws, and the catch
                // turns that into a null result.
                bitmapImage.StreamSource = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource);
                bitmapImage.EndInit();
            }
            catch
            {
                bitmapImage = null;
            }

            return bitmapImage;
        }

        string _imgId = "";
        string _baseUrl = "";
        void IconButton_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if(!string.IsNullOrWhiteSpace(_imgId))
                {
                    // The image id is used as a file name inside the folder from FolderService, so
                    // an image downloaded once is read from disk on later loads.
                    string localImageFilePath = Path.Combine(new FolderService().GetImageFolder(), _imgId);

                    if (File.Exists(localImageFilePath))
                    {
                        Icon = ReadImageFromFile(localImageFilePath);
                    }
                    else
                    {
                        // _baseUrl is passed as the full download address, and the file is saved
                        // under the same local path checked above.
                        DownloadImage(_baseUrl, localImageFilePath);
                    }
                }                
            }
            catch (Exception ex)
            {
                // Reached only if the folder lookup, path building or file read throws; download
                // failures are caught inside DownloadImage and do not get here.
                Icon = EmbeddedResourceToBitmapImage("SCP.Desktop.Components.Core.Resources.tool.png");
            }
        }

        /// <summary>
        /// The first argument is used as the complete URI to fetch; if the URI is malformed or
        /// starting the download fails, the empty catch drops it and Icon stays unchanged.
        /// </summary>
        private void DownloadImage(string imgId, string localImageFilePath)
        {
            try
            {
                WebClient web = new WebClient();

                if (File.Exists(localImageFilePath))
                    File.Delete(localImageFilePath);

                web.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler((o, e) =>
                {
                    // On cancel or error nothing is assigned, so the button keeps whatever Icon it
                    // had.
                    if (!e.Cancelled && e.Error == null)
                    {
                        web.Dispose();
                        // Dispatcher.Invoke puts the Icon assignment on the button's UI thread
                        // whichever thread raises the completion event.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            Icon = ReadImageFromFile(localImageFilePath);
                        }));
                    }
                });

                web.DownloadFileAsync(new System.Uri(imgId), localImageFilePath);
            }
            catch (Exception err)
            { }
        }

        /// <summary>
        /// Reads the whole file into a byte array and decodes it from a MemoryStream, so the file
        /// handle is released when the using block ends and the file can later be deleted or
        /// overwritten; the (int) cast caps this at files under 2 GB.
        /// </summary>
        private BitmapImage ReadImageFromFile(string filePath)
        {
            BitmapImage image = null;
            using (BinaryReader reader = new BinaryReader(File.Open(filePath, FileMode.Open)))
            {
                FileInfo fileInfo = new FileInfo(filePath);
                Byte[] bytes = reader.ReadBytes((int)fileInfo.Length);
                reader.Close();
                image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = new MemoryStream(bytes);
                image.EndInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
            }

            return image;
        }
    }
}
