/*
 * Shows a GDI+ bitmap in a WPF Image by converting its current frame to a BitmapSource each time
 * ImageAnimator reports a new frame. Setting Image moves the animation over to the new bitmap.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// An image in a chat bubble or the input box. Image takes a bitmap (an animated face plays its
    /// frames); Location keeps the face's resource path and ImageType the kind of picture.
    /// </summary>
    public class ImageExpender : System.Windows.Controls.Image
    {
        private Bitmap _bitmap;

        public string Location { get; set; }

        public string ImageType { get; set; }

        public Bitmap Image
        {
            get { return _bitmap; }
            set
            {
                if (_bitmap != null)
                {
                    // Unhooks the old bitmap first, so its frame events no longer reach this
                    // control.
                    ImageAnimator.StopAnimate(_bitmap, OnFrameChanged);
                }
                _bitmap = value;
                if (value == null)
                {
                    Source = null;
                    return;
                }
                ShowFrame();
                if (ImageAnimator.CanAnimate(value))
                {
                    ImageAnimator.Animate(value, OnFrameChanged);
                }
            }
        }

        private void OnFrameChanged(object sender, EventArgs e)
        {
            // ImageAnimator raises frame changes off the UI thread, so the redraw is queued on the
            // control's Dispatcher.
            Dispatcher.BeginInvoke(new Action(ShowFrame));
        }

        private void ShowFrame()
        {
            Bitmap bitmap = _bitmap;
            if (bitmap == null)
            {
                return;
            }
            ImageAnimator.UpdateFrames(bitmap);
            IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                Source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                // The HBITMAP from GetHbitmap is a GDI handle that must be freed here; without
                // this, every shown frame would leak one handle.
                DeleteObject(hBitmap);
            }
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
    }
}
