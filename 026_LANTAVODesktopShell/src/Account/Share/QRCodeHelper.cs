/*
 * Generates QR code images with ZXing.Net. Generate encodes text as a 300x300 UTF-8 code at
 * error-correction level H, redraws it onto a 32-bit ARGB bitmap, stamps a logo on a white patch
 * at the centre and saves the result to a file in the given format. GenByZXingNet returns a plain
 * square code in memory with no margin and no logo.
 */
using System.Collections.Generic;
using Bitmap = System.Drawing.Bitmap;
using System.Drawing.Imaging;
using System;
using Graphics = System.Drawing.Graphics;
using Brushes = System.Drawing.Brushes;

namespace LANTAVO.Desktop.Shell.Account.Share
{
    class QRCodeHelper
    {
        public static void Generate(string text, string LogoPth, string serverPth, ImageFormat imgFrt)
        {
            Bitmap logobmp = new Bitmap(LogoPth);
            var write = new ZXing.MultiFormatWriter();
            var hint = new Dictionary<ZXing.EncodeHintType, object>();
            hint.Add(ZXing.EncodeHintType.CHARACTER_SET, "UTF-8");
            // Level H lets the code survive the largest share of damaged modules, which is what
            // allows the centre logo to cover part of the symbol and still scan.
            hint.Add(ZXing.EncodeHintType.ERROR_CORRECTION,
              ZXing.QrCode.Internal.ErrorCorrectionLevel.H);
            hint.Add(ZXing.EncodeHintType.MARGIN, 1);
            var result = write.encode(text, ZXing.BarcodeFormat.QR_CODE, 300, 300, hint);
            ZXing.BarcodeWriter writer = new ZXing.BarcodeWriter();
            Bitmap bitmap = writer.Write(result);
            // 绘制二维码
            int[] bgColorRect = result.getEnclosingRectangle();//得到的是用于做logo的矩形
            //判断logo的尺寸是否过大
            int logoWidth = Math.Min((int)(bgColorRect[2] / 3.5), logobmp.Width);
            int logoHeight = Math.Min((int)(bgColorRect[3] / 3.5), logobmp.Height);

            // Top-left corner that centres the logo; with a 300-pixel bitmap and an 82-pixel logo,
            // (300 - 82) / 2 = 109.
            int width = (bitmap.Width - logoWidth) / 2;
            int height = (bitmap.Height - logoHeight) / 2;
            //绘制logo
            //背景高清化
            Bitmap heightqualityBitmap = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(heightqualityBitmap))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.DrawImage(bitmap, 0, 0);
            }
            Graphics bitGraphics = Graphics.FromImage(heightqualityBitmap);
            // The white patch goes down first so transparent logo pixels show white instead of QR
            // modules.
            bitGraphics.FillRectangle(Brushes.White, width, height, logoWidth, logoHeight);
            bitGraphics.DrawImage(logobmp, width, height, logoWidth, logoHeight);

            heightqualityBitmap.Save(serverPth, imgFrt);
            heightqualityBitmap.Dispose();
        }

        /// <summary>
        /// 用ZXing.net类库实现二维码生成功能
        /// </summary>
        /// <param name="msg">输入的URL地址</param>
        /// <param name="codeSizeInPixels">生成二维码图片的高度和宽度</param>
        public static Bitmap GenByZXingNet(string msg, int codeSizeInPixels = 250)
        {
            // Margin 0 removes the quiet zone; the image is codeSizeInPixels square, 250 unless
            // given.
            ZXing.Common.EncodingOptions options = null;
            options = new ZXing.Common.EncodingOptions
            {
                Height = codeSizeInPixels,
                Width = codeSizeInPixels,
                Margin = 0
            };
            // 构建二维码的写入和参数配置信息
            ZXing.BarcodeWriter writer = new ZXing.BarcodeWriter { Format = ZXing.BarcodeFormat.QR_CODE, Options = options };
            // Hints join the options' own dictionary, matching Generate's UTF-8 and level H
            // settings.
            writer.Options.Hints.Add(ZXing.EncodeHintType.CHARACTER_SET, "UTF-8");
            writer.Options.Hints.Add(ZXing.EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.H);
            return writer.Write(msg);
        }
    }
}
