/*
 * Builds the images for device tiles and file states as 16 by 16 solid-colour bitmaps, each frozen
 * after it is drawn. Each one is created on its first request through its Lazy field, and that
 * same instance is then returned to every later caller.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValdeTec.Model;

namespace ValdeTec.Api.Common
{
    /// <summary>
    /// 设备格子与文件状态的图片。原图不在程序里，这里用代码生成的纯色占位图（已冻结，可跨线程共用）
    /// </summary>
    public static class ImageSourceHelper
    {
        /// <summary>
        /// Lazy runs the Solid factory once, on the first read of Value, and by default does so
        /// thread-safely, so concurrent callers share one bitmap.
        /// </summary>
        private static readonly Lazy<ImageSource> deviceLoadingUsb = new(() => Solid(Color.FromRgb(0x5A, 0x5A, 0x5A)));
        private static readonly Lazy<ImageSource> deviceLoadingWifi = new(() => Solid(Color.FromRgb(0x4A, 0x55, 0x66)));
        private static readonly Lazy<ImageSource> deviceMain = new(() => Solid(Colors.Transparent));
        private static readonly Lazy<ImageSource> disconnect = new(() => Solid(Color.FromRgb(0x2B, 0x2B, 0x2B)));
        private static readonly Lazy<ImageSource> fileSuccess = new(() => Solid(Color.FromRgb(0x2E, 0xA0, 0x43)));
        private static readonly Lazy<ImageSource> fileFail = new(() => Solid(Color.FromRgb(0xD1, 0x34, 0x38)));
        private static readonly Lazy<ImageSource> fileDistributeWindow = new(() => Solid(Colors.Transparent));

        private static ImageSource Solid(Color color)
        {
            const int size = 16;
            var bitmap = new WriteableBitmap(size, size, 96, 96, PixelFormats.Bgra32, null);
            int[] pixels = new int[size * size];
            // Packs the colour as one int per pixel. On little-endian memory this lays the bytes
            // out as B, G, R, A, which is what Bgra32 needs. An alpha of 0xFF shifted by 24 only
            // sets the sign bit.
            Array.Fill(pixels, color.A << 24 | color.R << 16 | color.G << 8 | color.B);
            // The stride is one row in bytes: 16 pixels times 4 bytes gives 64.
            bitmap.WritePixels(new Int32Rect(0, 0, size, size), pixels, size * 4, 0);
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// 连接中（USB 与网络各一张）
        /// </summary>
        public static ImageSource GetDeviceLoading(bool isUsb)
        {
            return isUsb ? deviceLoadingUsb.Value : deviceLoadingWifi.Value;
        }

        /// <summary>
        /// 已连接（画面显示后）
        /// </summary>
        public static ImageSource GetDeviceMain()
        {
            return deviceMain.Value;
        }

        /// <summary>
        /// 已断开
        /// </summary>
        public static ImageSource GetDisconnect(ConnectType connectType)
        {
            // connectType is not read, so every connection type gets the same image.
            return disconnect.Value;
        }

        public static ImageSource GetFileSuccess()
        {
            return fileSuccess.Value;
        }

        public static ImageSource GetFileFail()
        {
            return fileFail.Value;
        }

        public static ImageSource GetFileDistributeWindow()
        {
            return fileDistributeWindow.Value;
        }
    }
}
