// Plain stand-in for the native Direct3D renderers of the first commit (small canvas and host views):
// they draw through WPF WriteableBitmaps, see each class.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;
using ValdeTec.Api.Decode;
using ValdeTec.Tools;
using ValdeTec.Views.Pages;
using Bitmap = SharpDX.Direct2D1.Bitmap;
using Image = System.Windows.Controls.Image;
using PixelFormat = SharpDX.Direct2D1.PixelFormat;

namespace ValdeTec.Api.FFmpeg
{
    /// <summary>
    /// The canvas all small previews are drawn on. A plain stand-in for a Direct3D surface: it
    /// draws with Direct2D into a WIC bitmap in memory (software), and EndUI copies that into the
    /// WriteableBitmap the page shows. In the write mode (FfmpegDecoding.isD3d9 false) frames are
    /// written straight into the locked WriteableBitmap instead.
    /// The bitmap has physical pixels: width x height device-independent units times the DPI
    /// factor, which is the unit setPar positions come in.
    /// </summary>
    public class D3DImageSourceSmall : IDisposable
    {
        private static readonly Factory d2dFactory = new Factory(FactoryType.MultiThreaded);
        private static readonly SharpDX.WIC.ImagingFactory wicFactory = new SharpDX.WIC.ImagingFactory();

        public bool isDisposed;
        public WriteableBitmap _d3dImageWrite;
        public WriteableBitmap _d3dImage => _d3dImageWrite;
        public Int32Rect imageSourceRect;

        private readonly int pixelWidth;
        private readonly int pixelHeight;
        private SharpDX.WIC.Bitmap wicBitmap;
        private WicRenderTarget renderTarget;
        private readonly object drawLock = new();
        private bool isDrawing;
        private bool isReture;

        /// <summary>
        /// A frame held on the CPU (BGRA) for the write mode.
        /// </summary>
        public class WriteBitmap
        {
            public IntPtr data;
            public int stride;
            public int width;
            public int height;
        }

        public D3DImageSourceSmall(int width, int height, bool isSmall)
        {
            double dpiX = Math.Max(DpiHelper.xAdapter, 0.1), dpiY = Math.Max(DpiHelper.yAdapter, 0.1);
            pixelWidth = Math.Max(1, (int)(width * dpiX));
            pixelHeight = Math.Max(1, (int)(height * dpiY));
            _d3dImageWrite = new WriteableBitmap(pixelWidth, pixelHeight, 96 * dpiX, 96 * dpiY, PixelFormats.Pbgra32, null);
            imageSourceRect = new Int32Rect(0, 0, pixelWidth, pixelHeight);
            wicBitmap = new SharpDX.WIC.Bitmap(wicFactory, pixelWidth, pixelHeight, SharpDX.WIC.PixelFormat.Format32bppPBGRA, SharpDX.WIC.BitmapCreateCacheOption.CacheOnLoad);
            renderTarget = new WicRenderTarget(d2dFactory, wicBitmap, new RenderTargetProperties(RenderTargetType.Software,
                new PixelFormat(SharpDX.DXGI.Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied), 0, 0, RenderTargetUsage.None, FeatureLevel.Level_DEFAULT));
        }

        /// <summary>
        /// Wraps a BGRA frame for drawing; the caller disposes it.
        /// </summary>
        public Bitmap GetBitmap(IntPtr data, int size, int stride, int width, int height)
        {
            if (isDisposed || data == IntPtr.Zero || width <= 0 || height <= 0)
            {
                return null;
            }
            lock (drawLock)
            {
                return new Bitmap(renderTarget, new SharpDX.Size2(width, height), new SharpDX.DataPointer(data, size), stride,
                    new BitmapProperties(new PixelFormat(SharpDX.DXGI.Format.B8G8R8A8_UNorm, AlphaMode.Ignore)));
            }
        }

        public void Begin()
        {
            lock (drawLock)
            {
                if (!isDisposed && !isDrawing)
                {
                    renderTarget.BeginDraw();
                    isDrawing = true;
                }
            }
        }

        /// <summary>
        /// Draws the bitmap into the rectangle, turned by angle quarter turns clockwise.
        /// </summary>
        public void Present(Bitmap bitmap, float x, float y, float width, float height, int angle)
        {
            lock (drawLock)
            {
                if (isDisposed || isReture)
                {
                    return;
                }
                Begin();
                float cx = x + width / 2, cy = y + height / 2;
                // A quarter turn swaps the sides, so the bitmap is laid out with swapped sides and
                // turned about the centre to fill the rectangle.
                float w = angle % 2 == 1 ? height : width, h = angle % 2 == 1 ? width : height;
                renderTarget.Transform = ToRaw(System.Numerics.Matrix3x2.CreateRotation((float)(angle * Math.PI / 2), new System.Numerics.Vector2(cx, cy)));
                renderTarget.DrawBitmap(bitmap, new RawRectangleF(cx - w / 2, cy - h / 2, cx + w / 2, cy + h / 2), 1f, BitmapInterpolationMode.Linear);
                renderTarget.Transform = ToRaw(System.Numerics.Matrix3x2.Identity);
            }
        }

        private static RawMatrix3x2 ToRaw(System.Numerics.Matrix3x2 m)
        {
            return new RawMatrix3x2(m.M11, m.M12, m.M21, m.M22, m.M31, m.M32);
        }

        private void End()
        {
            lock (drawLock)
            {
                if (isDrawing)
                {
                    isDrawing = false;
                    renderTarget.EndDraw();
                }
            }
        }

        public void EndD3d9(bool isPresent)
        {
            End();
        }

        public void EndD3d11(bool isRefresh)
        {
            End();
        }

        public void ClearD3d9()
        {
            lock (drawLock)
            {
                if (isDisposed)
                {
                    return;
                }
                Begin();
                renderTarget.Clear(new RawColor4(0, 0, 0, 0));
            }
        }

        public void ClearD3d11()
        {
            ClearD3d9();
        }

        /// <summary>
        /// The drawing target is usable (there is no device that can be lost in software).
        /// </summary>
        public bool CheckDeviceRemoved()
        {
            return !isDisposed && !isReture;
        }

        /// <summary>
        /// Stops drawing on this canvas; it is about to be replaced.
        /// </summary>
        public void SetReture()
        {
            isReture = true;
        }

        /// <summary>
        /// Copies the drawn canvas into the shown bitmap; must run on the UI thread.
        /// </summary>
        public void EndUI()
        {
            if (isDisposed)
            {
                return;
            }
            _d3dImageWrite.Lock();
            try
            {
                lock (drawLock)
                {
                    wicBitmap.CopyPixels(_d3dImageWrite.BackBufferStride, _d3dImageWrite.BackBuffer, _d3dImageWrite.BackBufferStride * pixelHeight);
                }
                _d3dImageWrite.AddDirtyRect(imageSourceRect);
            }
            finally
            {
                _d3dImageWrite.Unlock();
            }
        }

        /// <summary>
        /// Clears the shown bitmap; the caller holds its lock.
        /// </summary>
        public unsafe void ClearCanverWrite()
        {
            new Span<byte>((void*)_d3dImageWrite.BackBuffer, _d3dImageWrite.BackBufferStride * pixelHeight).Clear();
        }

        /// <summary>
        /// Write mode: scales a BGRA frame into the rectangle of the shown bitmap (nearest pixel),
        /// turned by angle quarter turns; the caller holds the bitmap's lock.
        /// </summary>
        public unsafe void WriteFrame(WriteBitmap frame, int x, int y, int width, int height, int angle)
        {
            if (isDisposed || isReture || frame == null || frame.data == IntPtr.Zero)
            {
                return;
            }
            byte* dst = (byte*)_d3dImageWrite.BackBuffer;
            int dstStride = _d3dImageWrite.BackBufferStride;
            for (int dy = Math.Max(0, -y); dy < height && y + dy < pixelHeight; dy++)
            {
                uint* row = (uint*)(dst + (y + dy) * dstStride);
                double v = (dy + 0.5) / height;
                for (int dx = Math.Max(0, -x); dx < width && x + dx < pixelWidth; dx++)
                {
                    double u = (dx + 0.5) / width, su = u, sv = v;
                    switch (angle)
                    {
                        case 1: su = v; sv = 1 - u; break;
                        case 2: su = 1 - u; sv = 1 - v; break;
                        case 3: su = 1 - v; sv = u; break;
                    }
                    int sx = Math.Min(frame.width - 1, (int)(su * frame.width));
                    int sy = Math.Min(frame.height - 1, (int)(sv * frame.height));
                    row[x + dx] = *(uint*)((byte*)frame.data + sy * frame.stride + sx * 4) | 0xFF000000;
                }
            }
        }

        public static void SafeRelease(IDisposable resource)
        {
            try
            {
                resource?.Dispose();
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            lock (drawLock)
            {
                if (isDisposed)
                {
                    return;
                }
                isDisposed = true;
                if (isDrawing)
                {
                    isDrawing = false;
                    try
                    {
                        renderTarget.EndDraw();
                    }
                    catch (Exception)
                    {
                    }
                }
                SafeRelease(renderTarget);
                SafeRelease(wicBitmap);
                renderTarget = null;
                wicBitmap = null;
            }
        }
    }

    /// <summary>
    /// A host frame surface of a given size and pixel layout (stand-in: only the size and layout
    /// its pool matches on; nothing draws on it).
    /// </summary>
    public class D3DImageSourceSmallHost : IDisposable
    {
        public int orivideoWidth;
        public int orivideoHeight;
        public FrameFormat frameFormat;
        public bool isDisposed;

        public D3DImageSourceSmallHost(int videoWidth, int videoHeight, FrameFormat format)
        {
            orivideoWidth = videoWidth;
            orivideoHeight = videoHeight;
            frameFormat = format;
        }

        public void Dispose()
        {
            isDisposed = true;
        }
    }

    /// <summary>
    /// A hardware-decoded frame surface (stand-in: nothing creates one; the decoder only releases it).
    /// </summary>
    public class D3DImageSourceSmallHW : IDisposable
    {
        public bool isDisposed;

        public void Dispose()
        {
            isDisposed = true;
        }
    }

    /// <summary>
    /// The large (host) view of one phone. A plain stand-in for a native render window: an Image
    /// showing a WriteableBitmap that each decoded BGRA frame is copied into on the UI thread.
    /// Clicking it gives the keyboard focus to the page's text box, as the native window did.
    /// </summary>
    public class D3DImageSourceSmallHWRGB : Image, IDisposable
    {
        /// <summary>
        /// false: the page creates its surface at once.
        /// </summary>
        public static bool isSupportD3d11First = false;

        public bool IsSupportD3d11;
        public bool IsInitComple;
        public bool isDisposed;
        public int currentangle = -1;
        public HostDevicePage hostDevicePage;
        public TextBox textBox1;
        public double titleHeight;
        public bool isFixed;
        public Action ErrorCreate;

        private WriteableBitmap bitmap;
        private double displayWidth = double.NaN;
        private double displayHeight = double.NaN;

        public D3DImageSourceSmallHWRGB(HostDevicePage _hostDevicePage, TextBox _textBox1, double _titleHeight, bool _isFixed)
        {
            hostDevicePage = _hostDevicePage;
            textBox1 = _textBox1;
            titleHeight = _titleHeight;
            isFixed = _isFixed;
            Stretch = Stretch.Fill;
            // Keys go to the input box of the window the view is in.
            PreviewMouseDown += (s, e) => (Window.GetWindow(this) is Views.Windows.HostDeviceWindow window ? window.textBox1 : textBox1)?.Focus();
            // As the native window did, moves with no button held (mouse-look) and the side buttons
            // go to the page, in its gridImg units; the page's own handlers take the rest.
            MouseMove += (s, e) =>
            {
                if (e.LeftButton == MouseButtonState.Released && e.RightButton == MouseButtonState.Released && e.MiddleButton == MouseButtonState.Released && e.XButton1 == MouseButtonState.Released && e.XButton2 == MouseButtonState.Released)
                {
                    var point = e.GetPosition(hostDevicePage.gridImg);
                    hostDevicePage.Move(point.X, point.Y);
                }
            };
            MouseDown += (s, e) => XButton(e, true);
            MouseUp += (s, e) => XButton(e, false);
            IsSupportD3d11 = true;
            IsInitComple = true;
        }

        private void XButton(MouseButtonEventArgs e, bool isDown)
        {
            if (e.ChangedButton != MouseButton.XButton1 && e.ChangedButton != MouseButton.XButton2)
            {
                return;
            }
            var point = e.GetPosition(hostDevicePage.gridImg);
            int button = e.ChangedButton == MouseButton.XButton1 ? 1 : 2;
            if (isDown)
            {
                hostDevicePage.XButtonDown(point.X, point.Y, button);
            }
            else
            {
                hostDevicePage.XButtonUp(point.X, point.Y, button);
            }
        }

        private byte[] frameData;
        private int frameStride, frameWidth, frameHeight, frameAngle;
        private bool isFramePending;
        private readonly object frameLock = new();

        /// <summary>
        /// Shows a BGRA frame turned by angle quarter turns clockwise. The frame is copied and
        /// drawn later on the UI thread, so the decoder never waits for the UI; when the UI is
        /// behind, only the newest frame is drawn.
        /// </summary>
        public void RenderFrame(IntPtr data, int stride, int width, int height, int angle)
        {
            if (isDisposed || data == IntPtr.Zero)
            {
                return;
            }
            lock (frameLock)
            {
                if (frameData == null || frameData.Length != stride * height)
                {
                    frameData = new byte[stride * height];
                }
                System.Runtime.InteropServices.Marshal.Copy(data, frameData, 0, frameData.Length);
                frameStride = stride;
                frameWidth = width;
                frameHeight = height;
                frameAngle = angle;
                if (isFramePending)
                {
                    return;
                }
                isFramePending = true;
            }
            Dispatcher.BeginInvoke(new Action(DrawFrame));
        }

        private void DrawFrame()
        {
            lock (frameLock)
            {
                isFramePending = false;
                if (isDisposed || frameData == null)
                {
                    return;
                }
                if (bitmap == null || bitmap.PixelWidth != frameWidth || bitmap.PixelHeight != frameHeight)
                {
                    bitmap = new WriteableBitmap(frameWidth, frameHeight, 96, 96, PixelFormats.Bgr32, null);
                    Source = bitmap;
                }
                bitmap.WritePixels(new Int32Rect(0, 0, frameWidth, frameHeight), frameData, frameStride, 0);
                if (currentangle != frameAngle)
                {
                    currentangle = frameAngle;
                    LayoutTransform = new RotateTransform(frameAngle * 90);
                    ApplySize();
                }
            }
        }

        public void Clear()
        {
            Dispatcher.Invoke(() =>
            {
                bitmap = null;
                Source = null;
            });
        }

        public void SizeChangedHandle(int newWidth, int newHeight, bool isMust)
        {
            Dispatcher.Invoke(() =>
            {
                if (isMust || displayWidth != newWidth || displayHeight != newHeight)
                {
                    displayWidth = newWidth;
                    displayHeight = newHeight;
                    ApplySize();
                }
            });
        }

        /// <summary>
        /// The view is laid out before its turn, so a quarter turn takes the sides swapped.
        /// </summary>
        private void ApplySize()
        {
            bool isTurned = currentangle % 2 == 1;
            Width = isTurned ? displayHeight : displayWidth;
            Height = isTurned ? displayWidth : displayHeight;
            // The page's holder was sized for the first frame; it takes the view's size after the turn.
            if (Parent is FrameworkElement holder)
            {
                holder.Width = displayWidth;
                holder.Height = displayHeight;
            }
        }

        /// <summary>
        /// Takes the view out of the page it was shown in.
        /// </summary>
        public void DestroyToWindow()
        {
            Dispatcher.Invoke(() =>
            {
                if (Parent is ContentControl contentControl)
                {
                    contentControl.Content = null;
                }
            });
        }

        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }
            isDisposed = true;
            DestroyToWindow();
            Dispatcher.Invoke(() => Source = null);
            bitmap = null;
        }
    }
}
