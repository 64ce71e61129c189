using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FFmpeg.AutoGen;
using ValdeTec.Api.Decode;
using ValdeTec.Api.FFmpeg;
using ValdeTec.Tools;
using ValdeTec.Views.Pages;

namespace ValdeTec.FFmpeg;

/// <summary>
/// The decode loop and the drawing of decoded frames. Frames are converted to BGRA in
/// outBufferPtr; the small previews are drawn from it by the Render loop, the host view gets each
/// frame as it is decoded.
/// </summary>
public unsafe partial class FfmpegDecoding
{
    /// <summary>
    /// Codec configuration (a packet with a negative time) kept to go in front of the next packet.
    /// </summary>
    private byte[] pendingConfig;

    /// <summary>
    /// Decodes every queued packet. Packets are taken under obj, so the decode workers keep the
    /// order even when several run for one phone.
    /// </summary>
    public void DecodeAll()
    {
        do
        {
            isFree = false;
            try
            {
                while (!isStop)
                {
                    lock (obj)
                    {
                        if (isStop || !ConcurrentBuff.TryDequeue(out var data))
                        {
                            break;
                        }
                        DecodeData(data);
                    }
                }
            }
            finally
            {
                isFree = true;
            }
        }
        while (!isStop && !ConcurrentBuff.IsEmpty);
    }

    private void DecodeData(VideoStreamData data)
    {
        if (data?.Data == null || data.Data.Length == 0)
        {
            return;
        }
        if (data.PresentationTimeUs < 0)
        {
            pendingConfig = data.Data;
            return;
        }
        var bytes = data.Data;
        if (pendingConfig != null)
        {
            bytes = new byte[pendingConfig.Length + data.Data.Length];
            pendingConfig.CopyTo(bytes, 0);
            data.Data.CopyTo(bytes, pendingConfig.Length);
            pendingConfig = null;
        }
        currentPts = data.PresentationTimeUs;
        fixed (byte* ptr = bytes)
        {
            byte* input = ptr;
            int size = bytes.Length;
            while (size > 0)
            {
                int used = ffmpeg.av_parser_parse2(parser, c, &pkt->data, &pkt->size, input, size, ffmpeg.AV_NOPTS_VALUE, ffmpeg.AV_NOPTS_VALUE, 0);
                if (used < 0)
                {
                    DecodeOnBroken();
                    return;
                }
                input += used;
                size -= used;
                if (pkt->size > 0)
                {
                    DecodePacket();
                    // A decode error stops the phone, which frees the parser.
                    if (isStop)
                    {
                        return;
                    }
                }
            }
        }
    }

    private void DecodePacket()
    {
        int ret = ffmpeg.avcodec_send_packet(c, pkt);
        if (ret < 0 && ret != ffmpeg.AVERROR(ffmpeg.EAGAIN))
        {
            FlashLogger.Error("send_packet " + deviceId + " " + GetErrorMessage(ret));
            return;
        }
        while (!isStop)
        {
            ret = ffmpeg.avcodec_receive_frame(c, frame);
            if (ret == ffmpeg.AVERROR(ffmpeg.EAGAIN) || ret == ffmpeg.AVERROR_EOF)
            {
                return;
            }
            if (ret < 0)
            {
                DecodeOnBroken();
                return;
            }
            OnFrame();
        }
    }

    /// <summary>
    /// A decoded frame: a new size re-creates the output buffer (and tells of a turn between
    /// portrait and landscape), then the frame is converted and shown.
    /// </summary>
    private void OnFrame()
    {
        if (isFirst)
        {
            isFirst = false;
            TempConcurrentBuff.Clear();
        }
        int frameWidth = frame->width, frameHeight = frame->height;
        if (frameWidth != width || frameHeight != height)
        {
            bool wasHorizontal = width > height;
            bool isChanged = width != 0 && wasHorizontal != frameWidth > frameHeight;
            SetOutBuffer(frameWidth, frameHeight);
            OnVideoSize?.Invoke(frameWidth, frameHeight);
            isDecodeSuccessWH = true;
            setisUseDecodeSuccessWHFlase();
            CurrentIsHorizontal = frameWidth > frameHeight;
            if (isChanged)
            {
                OnADBScreenOrientation?.Invoke(CurrentIsHorizontal, frameWidth, frameHeight);
            }
        }
        // The hardware path downloads NV12, software frames keep their own format.
        var sourceFormat = isHard && frame->hw_frames_ctx != null ? AVPixelFormat.AV_PIX_FMT_NV12 : (AVPixelFormat)frame->format;
        // A new size or format gives a new converter; otherwise the cached one is returned.
        oriPixFmt = sourceFormat;
        sws_context = ffmpeg.sws_getCachedContext(sws_context, width, height, sourceFormat, width, height, destinationPixFmt, ffmpeg.SWS_BILINEAR, null, null, null);
        // Under load small previews skip frames after decoding, so no reference frame is lost.
        if (CheckIsDrop())
        {
            return;
        }
        DecodePacket2();
    }

    /// <summary>The decoded video size changed (a turn, or a new screen size on the phone).</summary>
    public Action<int, int> OnVideoSize;

    private void SetOutBuffer(int newWidth, int newHeight)
    {
        isNewBuff = true;
        try
        {
            if (outBufferPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(outBufferPtr);
                outBufferPtr = IntPtr.Zero;
            }
            width = newWidth;
            height = newHeight;
            outBufferSize = ffmpeg.av_image_get_buffer_size(destinationPixFmt, width, height, 1);
            outBufferPtr = Marshal.AllocHGlobal(outBufferSize);
            ffmpeg.av_image_fill_arrays(ref outData, ref outLineSize, (byte*)outBufferPtr, destinationPixFmt, width, height, 1);
            lastWriteBitmap = new D3DImageSourceSmall.WriteBitmap { data = outBufferPtr, stride = outLineSize[0], width = width, height = height };
            desWidth = width;
            desHelght = height;
        }
        finally
        {
            isNewBuff = false;
        }
    }

    /// <summary>
    /// The frame in pframe is ready: it is converted to BGRA if DecodePacket2 left it as it was
    /// (the small preview path), a waiting screenshot is saved, and the host view is drawn.
    /// </summary>
    private void SaveBuffer(long pts)
    {
        if (!isHost && isD3d9 && isD3D11Small)
        {
            if (ffmpeg.sws_scale(sws_context, pframe->data, pframe->linesize, 0, height, outData, outLineSize) <= 0)
            {
                return;
            }
        }
        lastSendPts = pts;
        if (isSave)
        {
            isSave = false;
            SaveChangeJpeg(frame);
        }
        if (isHost)
        {
            HostRender();
        }
    }

    private void HostRender()
    {
        if (isSupportHostRender && D3DImageSourceSmallHWRGB != null && !D3DImageSourceSmallHWRGB.isDisposed)
        {
            IsSupportD3d11 = true;
            D3DImageSourceSmallHWRGB.RenderFrame(outBufferPtr, outLineSize[0], width, height, getAngleInDegrees());
            isShowed = true;
            lastRenderPts = currentPts;
            AddPts();
        }
        else if (PublicVar.HostDevicePageDic.TryGetValue(deviceId, out var page))
        {
            hostDevicePage = page;
            StartNoSupperHostRender(page);
        }
    }

    /// <summary>
    /// Draws the latest frame of this phone on the small canvas; false when nothing new was
    /// decoded since the last draw.
    /// </summary>
    public bool RenderSmall()
    {
        if (isStop || isHost || lastRenderPts == currentPts)
        {
            return false;
        }
        return DrawSmall();
    }

    /// <summary>
    /// Draws the last frame again (after the canvas was cleared).
    /// </summary>
    public void LastRender()
    {
        if (!isStop && !isHost)
        {
            DrawSmall();
        }
    }

    /// <summary>
    /// Draws the last frame again in the host view.
    /// </summary>
    public void LastHostRender()
    {
        if (isStop || !isHost || !Monitor.TryEnter(obj))
        {
            return;
        }
        try
        {
            if (!isStop && outBufferPtr != IntPtr.Zero && width > 0)
            {
                HostRender();
            }
        }
        finally
        {
            Monitor.Exit(obj);
        }
    }

    private bool DrawSmall()
    {
        var canvas = PublicVar.D3DImageSourceSmall;
        // The render loop does not wait for a decoder busy with a packet; the frame is drawn on
        // the next pass.
        if (canvas == null || canvas.isDisposed || viewportwidth <= 0 || viewportheight <= 0 || !Monitor.TryEnter(obj))
        {
            return false;
        }
        try
        {
            if (isStop || isNewBuff || outBufferPtr == IntPtr.Zero || width == 0)
            {
                return false;
            }
            if (isD3d9)
            {
                using (var bitmap = canvas.GetBitmap(outBufferPtr, outBufferSize, outLineSize[0], width, height))
                {
                    if (bitmap == null)
                    {
                        return false;
                    }
                    canvas.Present(bitmap, x, y, viewportwidth, viewportheight, getAngleInDegrees());
                }
            }
            else
            {
                canvas.WriteFrame(lastWriteBitmap, (int)x, (int)y, (int)viewportwidth, (int)viewportheight, getAngleInDegrees());
            }
            lastRenderPts = currentPts;
            isShowed = true;
            return true;
        }
        finally
        {
            Monitor.Exit(obj);
        }
    }

    #region 截图
    /// <summary>
    /// Saves the frame as a JPEG at screenshotPath.
    /// </summary>
    private void SaveChangeJpeg(AVFrame* source)
    {
        var jpeg = GetChangeJpeg(source);
        if (jpeg == null || string.IsNullOrEmpty(screenshotPath))
        {
            return;
        }
        var folder = Path.GetDirectoryName(screenshotPath);
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }
        File.WriteAllBytes(screenshotPath, jpeg);
    }

    /// <summary>
    /// The frame as JPEG bytes, converted to BGRA through its own scaler so the shown frame is
    /// not touched. A frame in GPU memory is downloaded first.
    /// </summary>
    private byte[] GetChangeJpeg(AVFrame* source)
    {
        if (source->hw_frames_ctx != null)
        {
            if (hframe == null)
            {
                return null;
            }
            ffmpeg.av_frame_unref(hframe);
            if (ffmpeg.av_hwframe_transfer_data(hframe, source, 0) != 0)
            {
                return null;
            }
            source = hframe;
        }
        int w = source->width, h = source->height;
        if (w <= 0 || h <= 0)
        {
            return null;
        }
        if (outBufferPtrTemp == IntPtr.Zero || currentUIDecWidth != w || currentUIDecHeight != h)
        {
            if (outBufferPtrTemp != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(outBufferPtrTemp);
            }
            currentUIDecWidth = w;
            currentUIDecHeight = h;
            outBufferSizeTemp = ffmpeg.av_image_get_buffer_size(AVPixelFormat.AV_PIX_FMT_BGRA, w, h, 1);
            outBufferPtrTemp = Marshal.AllocHGlobal(outBufferSizeTemp);
            ffmpeg.av_image_fill_arrays(ref outDataTemp, ref outLineSizeTemp, (byte*)outBufferPtrTemp, AVPixelFormat.AV_PIX_FMT_BGRA, w, h, 1);
        }
        sws_contextTemp = ffmpeg.sws_getCachedContext(sws_contextTemp, w, h, (AVPixelFormat)source->format, w, h, AVPixelFormat.AV_PIX_FMT_BGRA, ffmpeg.SWS_BILINEAR, null, null, null);
        if (ffmpeg.sws_scale(sws_contextTemp, source->data, source->linesize, 0, h, outDataTemp, outLineSizeTemp) <= 0)
        {
            return null;
        }
        var image = BitmapSource.Create(w, h, 96, 96, PixelFormats.Bgr32, null, outBufferPtrTemp, outBufferSizeTemp, outLineSizeTemp[0]);
        var encoder = new JpegBitmapEncoder { QualityLevel = Math.Clamp(quality, 1, 100) };
        encoder.Frames.Add(BitmapFrame.Create(image));
        using var stream = new MemoryStream();
        encoder.Save(stream);
        return stream.ToArray();
    }
    #endregion
}
