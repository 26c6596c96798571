/*
 * Shows a single image in a window. Setting ImageUrl to a non-empty value stores it and has
 * LoadUIImageHelper load that source into attachImage through this window's dispatcher. Setting
 * null or an empty string only updates the stored value.
 */
using System;
using System.Windows;
using LANTAVO.Common;
using LANTAVO.Desktop.Core;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// ImageViewWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ImageViewWindow : Window
    {
        private const string LOG_NAME = "ImageViewWindow";
        string imageUrl;

        public ImageViewWindow()
        {
            InitializeComponent();
        }

        public string ImageUrl
        {
            get { return imageUrl; }
            set
            {
                imageUrl = value;
                if (!string.IsNullOrEmpty(imageUrl))
                {
                    LoadUIImageHelper.LoadImageByMemory(attachImage, value, this.Dispatcher, LOG_NAME);
                }
            }
        }

        /// <summary>
        /// Returns true when the trimmed text matches an http or https host made of dot-separated
        /// word or hyphen labels, optionally followed by a path. Any exception, such as a null
        /// argument failing on Trim, gives false.
        /// </summary>
        private static bool IsUrl(string str)
        {
            try
            {
                string checkUrl = "^http(s)?://([\\w-]+\\.)+[\\w-]+(/[\\w- ./?%&=]*)?$";
                return System.Text.RegularExpressions.Regex.IsMatch(str.Trim(), checkUrl);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
