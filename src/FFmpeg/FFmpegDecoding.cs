/*
 * Decodes a compressed video stream (H.264, HEVC or AV1, chosen by a string code) with FFmpeg,
 * optionally through one hardware device context shared by every instance, and passes the frames
 * to Direct3D image sources for a host page or a small view. The constructor runs Start, which
 * builds the parser, packet, frames and decoder context. Packets arrive through AddBuff into a
 * concurrent queue, and the queue length also drives frame skipping when rendering. Rendering,
 * resizing, screenshots and Stop all take the obj lock and re-check isStop and isFree inside it.
 * Stop releases the image sources and then frees the native FFmpeg state through Dispose.
 */
using FFmpeg.AutoGen;
using ValdeTec.Api.Common;
using ValdeTec.Api.Decode;
using ValdeTec.Api.FFmpeg;
using ValdeTec.Model;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using ValdeTec.Views.Pages;
using ValdeTec.Views.Windows;
using SharpDX;
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static ValdeTec.UIHandle.UIMasterControl;

namespace ValdeTec.FFmpeg;

public unsafe partial class FfmpegDecoding : IDisposable
{
    private AVPixelFormat oriPixFmt;
    /// <summary>
    /// Target pixel format for conversion; the constructor sets it to BGRA.
    /// </summary>
    private AVPixelFormat destinationPixFmt;
    /// <summary>
    /// Raised by DecodeOnBroken at most once while isRestart is false, after the packet queue has
    /// been cleared.
    /// </summary>
    public Action OnBroken;
    /// <summary>
    /// Destination planes and strides that sws_scale fills in DecodePacket2; outBufferPtr,
    /// outBufferSize and outLineSize[0] are then handed to GetBitmap in StartNoSupperHostRender.
    /// </summary>
    private byte_ptrArray4 outData = new byte_ptrArray4();

    private int_array4 outLineSize = new int_array4();
    private IntPtr outBufferPtr = IntPtr.Zero;
    private int outBufferSize=0;
    private int data_size;
    string deviceId;
    SwsContext* sws_context;
    /// <summary>
    /// Packet queue filled by AddBuff. StartNoSupperHostRender compares its length with
    /// beginDropCount to decide whether to skip a frame.
    /// </summary>
    ConcurrentQueue<VideoStreamData> ConcurrentBuff = new ConcurrentQueue<VideoStreamData>();
    /// <summary>
    /// While isFirst is set, AddBuff also copies each packet here; Stop clears it only if isFirst
    /// is still true.
    /// </summary>
    ConcurrentQueue<VideoStreamData> TempConcurrentBuff = new ConcurrentQueue<VideoStreamData>();
    /// <summary>
    /// Hardware device context for the whole process. getHwctx creates it at most once, and each
    /// decoder context takes its own reference with av_buffer_ref.
    /// </summary>
    static AVBufferRef* hw_ctx;
    /// <summary>
    /// Cached decoder lookups shared by all instances and filled lazily by getdecoder under lockhw.
    /// </summary>
    static AVCodec* codecH264;
    static AVCodec* codecH265;

    //中间变量
    AVPacket* pkt;
    /// <summary>
    /// Parser, packet, frames and decoder context are allocated in Start and released in Dispose.
    /// </summary>
    AVCodecParserContext* parser;
    AVCodecContext* c;
    AVFrame* frame;
    /// <summary>
    /// Points at the frame that is actually converted or saved: frame for software output, hframe
    /// after a hardware transfer.
    /// </summary>
    AVFrame* pframe;
    /// <summary>
    /// Allocated only when Start attaches the hardware device; it receives the copy of a GPU frame
    /// in system memory.
    /// </summary>
    AVFrame* hframe;
    public Action<bool, int, int> OnADBScreenOrientation;
    bool isStop;
    int width;
    int height;
    bool isHost;
    bool isSave;
    private bool disposed;
    /// <summary>
    /// Checked together with isStop before the obj lock is taken in HandleSizeChanged,
    /// ShowLastData, Screenshot and GetScreenshot.
    /// </summary>
    public bool isFree = true;
    public bool CurrentIsHorizontal;


    /// <summary>
    /// When true, getWidth and getHeight report the decoded size. setisUseDecodeSuccessWHFlase sets
    /// it by comparing that size with the phone size.
    /// </summary>
    public bool isUseDecodeSuccessWH = true;
    public bool isDecodeSuccessWH;
    public bool IsDrop;
    /// <summary>
    /// While set, DecodePacket2 returns before SaveBuffer.
    /// </summary>
    private bool isNewBuff;

    private object lockobj = new object();
    bool isHardSuccess = false;
    /// <summary>
    /// Set by Start according to whether a hardware device context was attached to the decoder.
    /// </summary>
    private bool isHard = true;

    //转码
    public long currentPts = 0;

    //新逻辑
    public string VideoCodecType = string.Empty;
    byte_ptrArray4 outDataTempNV12 = new byte_ptrArray4();
    int_array4 outLineSizeTempNV12 = new int_array4();
    IntPtr outBufferPtrTempNV12 = IntPtr.Zero;
    int currentUIWidthNV12 = 0;
    int currentUIHeightNV12 = 0;
    //end

    //临时的变量存储

    byte_ptrArray4 outDataTemp = new byte_ptrArray4();
    int_array4 outLineSizeTemp = new int_array4();
    IntPtr outBufferPtrTemp = IntPtr.Zero;
    int currentUIWidth = 0;
    int currentUIHeight = 0;
    int currentUIDecWidth = 0;
    int currentUIDecHeight = 0;
    int outBufferSizeTemp=0;
    /// <summary>
    /// Second scaler context, freed together with sws_context in Dispose.
    /// </summary>
    SwsContext* sws_contextTemp;
    string screenshotPath = string.Empty;
    //end

    public bool isRGB = false;
    private D3DImageSourceSmallHost d3DImageSourceHost;
    private D3DImageSourceSmallHW d3DImageSourceHW;
    D3DImageSourceSmall D3DImageSourceWriteHost;
    public D3DImageSourceSmallHWRGB D3DImageSourceSmallHWRGB;
    /// <summary>
    /// Render mode switches for the whole process; setPar and DecodePacket2 branch on isD3d9 and
    /// isD3D11Small together.
    /// </summary>
    public static bool isD3D11Small = true;
    public static bool isD3d9 = true;
    public static bool isSupportHostRender = true;
    public static int JpegMaxValueCpu = 60;

    /// <summary>
    /// Becomes true after the first attempt in getHwctx, whether it succeeds, fails or throws.
    /// Later calls return the cached hw_ctx, which may be null, without trying again.
    /// </summary>
    private static bool isHardCheck = false;
    private static object lockhw = new object();
    public bool IsSupportD3d11 = false;
    public HostDevicePage hostDevicePage;
    public static bool isUseMax = true;
    private static int isDropSmallCount = 20;
    /// <summary>
    /// 硬解码bf
    /// </summary>
    /// <returns></returns>
    private static AVBufferRef* getHwctx()
    {
        try
        {
            // lockhw makes the first creation happen once even when several decoders start at the
            // same time.
            lock (lockhw)
            {
                if (isHardCheck)
                {
                    return hw_ctx;
                }
                // With no hardware type configured, the check is only marked done and hw_ctx is
                // left unchanged.
                if (MainWindow.HWtype != AVHWDeviceType.AV_HWDEVICE_TYPE_NONE)
                {
                    int ret;
                    fixed (AVBufferRef** hwCtxPtr = &hw_ctx)
                    {
                        ret = ffmpeg.av_hwdevice_ctx_create(hwCtxPtr, MainWindow.HWtype, null, null, 0);
                    }
                    // A non-zero result ends further attempts. Start treats a null return as "no
                    // hardware" and decodes in software.
                    if (ret != 0)
                    {
                        isHardCheck = true;
                        return hw_ctx;
                    }
                    if (hw_ctx == null)
                    {
                        isHardCheck = true;
                        FlashLogger.Error("hw_ctx：isnull");
                    }
                    else
                    {
                        isHardCheck = true;
                    }
                }
                else
                {
                    isHardCheck = true;
                }
            }
            
            return hw_ctx;
        }
        catch (Exception ex)
        {
            // An exception also ends further attempts, and this path returns null to the caller.
            isHardCheck = true;
            FlashLogger.Error("Current computer does not support hard decoding：" + ex.Message, ex);
        }
        return null;
    }


    private static AVCodec* getdecoder(AVCodecID aVCodecID)
    {
        // Decoder lookups are cached per codec in statics under the same lock as the hardware
        // context. Codecs other than H.264 and HEVC are looked up on each call without caching.
        lock (lockhw)
        {
            if (aVCodecID == AVCodecID.AV_CODEC_ID_H264)
            {
                if (codecH264==null)
                {
                    codecH264 = ffmpeg.avcodec_find_decoder(aVCodecID);
                }
                
                return codecH264;
            }
            else if (aVCodecID == AVCodecID.AV_CODEC_ID_HEVC)
            {
                if (codecH265 == null)
                {
                    codecH265 = ffmpeg.avcodec_find_decoder(aVCodecID);
                }
                
                return codecH265;
            }
            // Codecs other than H.264 and HEVC, such as AV1 when Start sees type "2", take this
            // uncached lookup.
            return ffmpeg.avcodec_find_decoder(aVCodecID);
        }
       
    }
    #region 分辨率
    /// <summary>
    /// Phone size supplied by setPhoneSize. getWidth and getHeight use it when the decoded size is
    /// not trusted, and setisUseDecodeSuccessWHFlase compares against it.
    /// </summary>
    private int phoneWidth;
    private int phoneHeight;

    public void setPhoneSize(int width, int height)
    {
        phoneWidth = width;
        phoneHeight = height;
    }


    /// <summary>
    /// When the decoded size is not used, orientation comes from the decoded frame and magnitude
    /// from the phone size. Example: decoded 1920x1080 with phone 1080x2400 gives width 2400 and
    /// height 1080.
    /// </summary>
    public int getWidth()
    {
        if (isUseDecodeSuccessWH)
        {
            return width;
        }
        if (width > height)
        {
            return Math.Max(phoneWidth, phoneHeight);
        }
        //长变短
        return Math.Min(phoneWidth, phoneHeight);
    }
    public int getHeight()
    {
        if (isUseDecodeSuccessWH)
        {
            return height;
        }
        if (width > height)
        {
            return Math.Min(phoneWidth, phoneHeight);
        }
        return Math.Max(phoneWidth, phoneHeight);
    }
    #endregion

    #region 改变流的4个暂时值
    /// <summary>
    /// Viewport position and size stored by setPar.
    /// </summary>
    float x = 0;
    float y = 0;
    float viewportwidth = 0;
    float viewportheight = 0;
    int deviceOriWidth = 0;
    int deviceOriHeight = 0;
    /// <summary>
    /// Start sets this to 0 for H.264 and to 1 for other codecs. Once a frame has been shown, a
    /// queue longer than this makes StartNoSupperHostRender skip presenting.
    /// </summary>
    int beginDropCount = 0;
    /// <summary>
    /// Values are multiplied by the DpiHelper adapters, except when isD3d9 is true and isD3D11Small
    /// is false; in that case they are stored as passed.
    /// </summary>
    public void setPar(double _x, double _y, double _viewportwidth, double _viewportheight)
    {
        if (isD3d9)
        {
            if (isD3D11Small)
            {
                x = (float)_x * DpiHelper.xAdapter;
                y = (float)_y * DpiHelper.yAdapter;
                viewportwidth = (float)_viewportwidth * DpiHelper.xAdapter;
                viewportheight = (float)_viewportheight * DpiHelper.yAdapter;
            }
            else
            {
                x = (float)_x;
                y = (float)_y;
                viewportwidth = (float)_viewportwidth;
                viewportheight = (float)_viewportheight;
            }
        }
        else
        {
            x = (float)_x * DpiHelper.xAdapter;
            y = (float)_y * DpiHelper.yAdapter;
            viewportwidth = (float)_viewportwidth * DpiHelper.xAdapter;
            viewportheight = (float)_viewportheight * DpiHelper.yAdapter;
        }
    }
    #endregion

    /// <summary>
    /// A negative Sort or PresentationTimeUs discards everything already queued, and the new packet
    /// is still enqueued as the first of a fresh queue.
    /// </summary>
    public void AddBuff(VideoStreamData data)
    {
        if (data.Sort < 0 || data.PresentationTimeUs < 0)
        {
            ConcurrentBuff.Clear();
        }
        ConcurrentBuff.Enqueue(data);
        if (isFirst)
        {
            TempConcurrentBuff.Enqueue(data);
        }
    }

    /// <summary>
    /// A cached viewport for this device is removed from UIMasterControl.setParCache with
    /// TryRemove, so it is applied only once, after Start has built the decoder.
    /// </summary>
    public FfmpegDecoding(string _deviceId,bool _isHost, string _VideoCodecType, int _deviceOriWidth, int _deviceOriHeight)
    {
        VideoCodecType = _VideoCodecType;
        deviceId = _deviceId;
        deviceOriWidth = _deviceOriWidth;
        deviceOriHeight = _deviceOriHeight;
        isHost = _isHost;
        if (isHost)
        {
            SetHostScreen();
        }
        destinationPixFmt = AVPixelFormat.AV_PIX_FMT_BGRA;
        Start();
        (double, double, double, double) xywh;
        if (UIMasterControl.setParCache.TryRemove(deviceId,out xywh))
        {
            setPar(xywh.Item1, xywh.Item2, xywh.Item3, xywh.Item4);
        }
    }
    private int HostScreenWidth;
    private int HostScreenHeight;
    private int quality;
    private int currentSmallScreenWidth;
    private int currentSmallScreenHeight;
    private int currentHostScreenWidth;
    private int currentHostScreenHeight;
    private void Start()
    {
        // Codes other than "0", "1" and "2" keep this H.264 default.
        AVCodecID aVCodecID = AVCodecID.AV_CODEC_ID_H264;
        switch (VideoCodecType)
        {
            case "0":
                aVCodecID = AVCodecID.AV_CODEC_ID_H264;
                break;
            case "1":
                aVCodecID = AVCodecID.AV_CODEC_ID_HEVC;
                break;
            case "2":
                aVCodecID = AVCodecID.AV_CODEC_ID_AV1;
                break;
        }
        // H.264 tolerates no queued backlog before a frame is skipped; the other codecs tolerate
        // one waiting packet.
        if (VideoCodecType =="0")
        {
            beginDropCount = 0;
        }
        else
        {
            beginDropCount = 1;
        }
        // Allocation failures here are only logged, and Start carries on.
        parser = ffmpeg.av_parser_init((int)aVCodecID);
        if (parser == null)
        {
            FlashLogger.Error("parser is null");
        }

        pkt = ffmpeg.av_packet_alloc();
        if (pkt == null)
        {
            FlashLogger.Error("pkt is null");
        }
        frame = ffmpeg.av_frame_alloc();
        if (frame == null)
        {
            FlashLogger.Error("frame is null");
        }
        pframe = ffmpeg.av_frame_alloc();

        

        var codec = getdecoder(aVCodecID);
        c = ffmpeg.avcodec_alloc_context3(codec);
        if (c == null)
        {
            FlashLogger.Error("c is null");
        }
        // A single decoding thread avoids the extra per-thread frame delay that FFmpeg frame
        // threading adds.
        c->thread_count = 1;
        //设置硬解码
        try
        {
            // Hardware is tried only when a device type is configured and isHardRestart is false.
            // The context holds its own reference to the shared hw_ctx, and hframe is allocated
            // only on this path.
            if (MainWindow.HWtype != AVHWDeviceType.AV_HWDEVICE_TYPE_NONE && isHardRestart==false)
            {
                var hwPointer = getHwctx();
                if (hwPointer != null)
                {
                    c->hw_device_ctx = ffmpeg.av_buffer_ref(hwPointer);
                    hframe = ffmpeg.av_frame_alloc();
                    isHard = true;
                }
                else
                {
                    isHard = false;
                }
            }
            else
            {
                isHard = false;
            }
        }
        catch (Exception ex)
        {
            isHard = false;
            FlashLogger.Error("Current computer does not support hard decoding：" + ex.Message, ex);
        }
        // A null codec here opens the decoder given to avcodec_alloc_context3. A failure is logged
        // as text through GetErrorMessage and is not thrown.
        var ret = ffmpeg.avcodec_open2(c, null, null);
        if (ret < 0)
        {
            FlashLogger.Error(GetErrorMessage(ret));
        }
        SetQuality();
    }

    public void SetHostScreen()
    {
        // Host size is derived from the device's original dimensions. Only the constructor and
        // SetIsHost call this, and only when the decoder is in host mode.
        HostScreenWidth = UIMasterControl.Instance.getDeviceHostWidth(deviceOriWidth, deviceOriHeight);
        HostScreenHeight = UIMasterControl.Instance.getDeviceHostHeight(deviceOriWidth, deviceOriHeight);
    }
    public void SetIsHost(bool _isHost, int _deviceOriWidth, int _deviceOriHeight)
    {
        deviceOriWidth = _deviceOriWidth;
        deviceOriHeight = _deviceOriHeight;
        // Switching mode sets Render.isDropSmall and refreshes the host size (when hosting) and
        // the quality for the new mode.
        Render.isDropSmall = true;
        isHost = _isHost;
        if (isHost)
        {
            SetHostScreen();
        }
        SetQuality();
    }

    public void SetQuality()
    {
        // Quality depends on isHost, so this must run again whenever isHost changes.
        quality = UIWindow.GetQuality(isHost);
    }
    public void setisDecodeSuccessWHFalse()
    {
        isDecodeSuccessWH = false;
    }
    public void setisUseDecodeSuccessWHFlase()
    {
        // The decoded size is trusted only if both the short and the long sides are within 100
        // pixels of the phone's, whatever the orientation. Example: phone 1080x2400 and decoded
        // 2340x1080 differ by 0 and 60, so the flag becomes true.
        if ( Math.Abs( Math.Min(phoneWidth, phoneHeight) - Math.Min(width, height)) < 100 && Math.Abs(Math.Max(phoneWidth, phoneHeight) - Math.Max(width, height)) < 100)
        {
            isUseDecodeSuccessWH = true;
        }
        else
        {
            isUseDecodeSuccessWH = false;
        }
    }

    /// <summary>
    /// While true, AddBuff also copies every packet into TempConcurrentBuff.
    /// </summary>
    bool isFirst = true;

    /// <summary>
    /// Counters for the drop cycle in CheckIsDrop.
    /// </summary>
    int dropCount = 11;
    int maxPframCount = 2;
    /// <summary>
    /// 检测是否需要丢弃
    /// </summary>
    /// <returns></returns>
    private bool CheckIsDrop()
    {
        // Only a non-host decoder with MainWindow.isDrop set drops frames. Calls 1–11 return true,
        // calls 12–13 return false, and call 14 returns true and restores both counters. From then
        // on the pattern is 12 drops followed by 2 keeps.
        if (!isHost && MainWindow.isDrop)
        {
            if (dropCount > 0)
            {
                Console.WriteLine("drop------");
                dropCount--;
                return true;
            }
            else
            {
                if (maxPframCount > 0)
                {
                    maxPframCount--;
                }
                else
                {
                    Console.WriteLine("drop-2-----");
                    dropCount = 11;
                    maxPframCount = 2;
                    return true;
                }
            }
        }
        return false;
    }

    #region 大小改变
    bool isResize = false;
    public void HandleSizeChanged(int newWidth,int newHeight,bool isLock = true,bool isMust = false)
    {
        // With isLock true and isFree set, the resize is serialized with rendering through obj;
        // otherwise it runs without the lock. In both cases isResize is cleared in finally, even
        // if SizeChangedHandle throws.
        isResize = true;
        if (isLock && isFree)
        {
            lock (obj)
            {
                try
                {
                    if (D3DImageSourceSmallHWRGB != null && !D3DImageSourceSmallHWRGB.isDisposed)
                    {
                        D3DImageSourceSmallHWRGB.Clear();
                        D3DImageSourceSmallHWRGB.SizeChangedHandle(newWidth, newHeight,isMust);
                    }
                }
                finally
                {
                    isResize = false;
                }

            }
        }
        else
        {
            try
            {
                if (D3DImageSourceSmallHWRGB != null && !D3DImageSourceSmallHWRGB.isDisposed)
                {
                    D3DImageSourceSmallHWRGB.Clear();
                    D3DImageSourceSmallHWRGB.SizeChangedHandle(newWidth, newHeight, isMust);
                }
            }
            finally
            {

                isResize = false;
            }
            
        }
    }
    #endregion

    #region
    private object lastBitmaplock = new object();
    #endregion

    #region glpbal
    int countGlpbal = 0;
    private DateTime beginspanGlpbal = DateTime.UtcNow;

    private void AddPts()
    {
        // Counts rendered frames and reports the count to APIAdapter.PtsCallBack once a call
        // arrives at least 1000 ms after the last report. Example: if the 31st call comes 1001 ms
        // after the last report, 31 is reported and the count resets.
        countGlpbal++;
        if ((DateTime.UtcNow - beginspanGlpbal).TotalMilliseconds >= 1000)
        {
           APIAdapter.PtsCallBack(deviceId, countGlpbal);
            countGlpbal = 0;
            beginspanGlpbal = DateTime.UtcNow;
        }
    }
    #endregion


    #region 垂直还是水平
    int getAngleInDegrees()
    {

        // When horizontal, rotation 0 maps to 1, 1 maps to 0 (through 4), 2 maps to 3 and 3 maps
        // to 2. When vertical the value passes through unchanged, except that 4 becomes 0.
        int currentRotate = isHost? UIWindow.CurrentHostRotate : UIWindow.CurrentSmallRotate;
        int actRotate;
        if (CurrentIsHorizontal)
        {
            actRotate = (4 - currentRotate) > 3 ? 1 : (5 - currentRotate);
        }
        else
        {
            actRotate = currentRotate;
        }
        if (actRotate == 4)
        {
            return 0;
        }
        return actRotate;
    }

    #endregion
    /// <summary>
    /// 释放Host的d3d9
    /// </summary>
    public void DisposeImageSourceHost()
    {
        // Each of the four image sources is released on its own, with errors swallowed, and its
        // field set to null. A failure in one therefore does not stop the others, and a second
        // call does nothing.
        if (D3DImageSourceSmallHWRGB != null)
        {
            try
            {
                HostDevicePage hostDevicePage;
                if (PublicVar.HostDevicePageDic.TryGetValue(deviceId, out hostDevicePage))
                {
                    // The host page's content is cleared before the RGB source goes back to its
                    // factory.
                    hostDevicePage.ClearContentControl();
                }
                D3DImageHostRGBSourceFactory.ReleaseD3DImageSource(D3DImageSourceSmallHWRGB);
            }
            catch (Exception)
            {
            }
            D3DImageSourceSmallHWRGB = null;
        }
        if (d3DImageSourceHW != null)
        {
            try
            {
                d3DImageSourceHW.Dispose();
            }
            catch (Exception)
            {
            }
            d3DImageSourceHW = null;
        }
        if (d3DImageSourceHost != null)
        {
            try
            {
                D3DImageHostSourceFactory.ReleaseD3DImageSource(d3DImageSourceHost);
            }
            catch (Exception)
            {
            }
            d3DImageSourceHost = null;
        }
        if (D3DImageSourceWriteHost!=null)
        {
            try
            {
                D3DImageSourceFactory.ReleaseD3DImageSource(D3DImageSourceWriteHost);
            }
            catch (Exception)
            {
            }

            D3DImageSourceWriteHost = null;
        }
    }
    /// <summary>
    /// 不支持
    /// </summary>
    /// <param name="hostDevicePage"></param>
    private void StartNoSupperHostRender( HostDevicePage hostDevicePage)
    {
        if (D3DImageSourceWriteHost == null)
        {
            // The write target is created lazily on the page's dispatcher, with a square size of
            // MaxHostHeight by MaxHostHeight.
            hostDevicePage.Dispatcher.Invoke(() =>
            {
                D3DImageSourceWriteHost = D3DImageSourceFactory.GetD3DImageSource(UIMasterControl.MaxHostHeight, UIMasterControl.MaxHostHeight);
                hostDevicePage.hostImg.Source = D3DImageSourceWriteHost._d3dImage;
                hostDevicePage.hostImg.Stretch = Stretch.None;
            });
            
        }
        // Wraps the BGRA buffer that sws_scale filled. A null bitmap sets isGetBitmapComple and
        // skips this frame.
        SharpDX.Direct2D1.Bitmap img = D3DImageSourceWriteHost.GetBitmap(outBufferPtr, outBufferSize, outLineSize[0], desWidth, desHelght);
        if (img == null)
        {
            isGetBitmapComple = true;
            return;
        }
        // Once a frame has been shown, a backlog above beginDropCount drops this frame so
        // rendering catches up. The first frame is always presented.
        if (isShowed && ConcurrentBuff.Count > beginDropCount)
        {
            img.Dispose();
            return;
        }
        // lastSendPts is recorded before presenting and copied into lastRenderPts only after the
        // present completes, so ShowLastData can tell whether the current frame reached the
        // screen.
        lastSendPts = currentPts;

        D3DImageSourceWriteHost.Begin();
        D3DImageSourceWriteHost.Present(img, 0, 0, hostDevicePage.ViewModel.VideoWidth, hostDevicePage.ViewModel.VideoHeight, getAngleInDegrees());
        D3DImageSourceWriteHost.EndD3d9(true);
        // EndUI runs on the page's dispatcher, and any error from it is ignored.
        hostDevicePage.Dispatcher.Invoke(() => {
            try
            {
                D3DImageSourceWriteHost.EndUI();
            }
            catch (Exception)
            {
            }
        });
        isShowed = true;
        img.Dispose();
        lastRenderPts = lastSendPts;
        AddPts();
    }
    #region Pause


    public bool isPause;
    /// <summary>
    /// 显示最后的图像
    /// </summary>
    public void ShowLastData()
    {
        // The flags are tested both before and after taking obj, so a Stop that happens in between
        // is seen. Nothing is redrawn when no frame has been decoded yet or when lastRenderPts
        // already equals currentPts.
        if (!isStop && isFree)
        {
            lock (obj)
            {
                if (!isStop && isFree)
                {
                    if (frame->width == 0 || frame->height == 0 || width == 0 || height == 0)
                    {
                        return;
                    }
                    if (lastRenderPts == currentPts)
                    {
                        return;
                    }
                    DecodePacket2();
                }
            }
        }
        
    }

    private void DecodePacket2()
    {
        #region 才用硬解码
        if (isHard)
        {

            // A frame with hw_frames_ctx set lives in GPU memory and is copied into hframe; a
            // failed copy skips the frame.
            if (frame->hw_frames_ctx != null)//表示解码成功
            {
                isHardSuccess = true;
                ffmpeg.av_frame_unref(hframe);
                //从显卡内存复制到内存
                var trsRet = ffmpeg.av_hwframe_transfer_data(hframe, frame, 0);
                if (trsRet != 0)
                {
                    return;
                }
                if (isNewBuff)
                {
                    return;
                }
                pframe = hframe;
            }
            else
            {
                isHardSuccess = false;
                pframe = frame;
            }
        }
        else
        {
            isHardSuccess = false;
            pframe = frame;
        }
        #endregion
        // Only NV12 is accepted from the hardware path; other transferred formats skip the frame.
        if (isHardSuccess && pframe->format != (int)AVPixelFormat.AV_PIX_FMT_NV12)
        {
            return;
        }
        // The frame is converted into outData only when isD3d9 is true and the decoder is either
        // hosting or not using isD3D11Small. Otherwise the frame goes to SaveBuffer without this
        // conversion.
        if (isD3d9)
        {
            if (isD3D11Small==false || isHost)
            {
                if (ffmpeg.sws_scale(sws_context, pframe->data, pframe->linesize, 0, height,
              outData, outLineSize) <= 0)
                {
                    return;
                }
            }
        }
        // Checked again after conversion; while it is set, nothing is saved.
        if (isNewBuff)
        {
            return;
        }
        SaveBuffer(currentPts);
    }
    #endregion
    #region Broken
    bool isRestart = false;
    bool isHardRestart = false;
    bool isUseUISize = false;
    bool isRealChangeed = false;
    public void DecodeOnBroken()
    {
        // isRestart makes this one-shot, and a stopped decoder never raises it. Queued packets are
        // discarded before OnBroken runs.
        if (!isRestart && !isStop)
        {
            isRestart = true;
            ConcurrentBuff.Clear();
            OnBroken?.Invoke();
        }
    }
    #endregion
    #region Screenshot
    public void Screenshot(string ScreenshotPath)
    {
        // The path and the isSave flag are stored even when the decoder is stopped or busy, and
        // the flag stays set in that case. Under the lock, an existing decoded frame is saved at
        // once and the flag is cleared.
        screenshotPath = ScreenshotPath;
        isSave = true;
        if (!isStop && isFree)
        {
            lock (obj)
            {
                if (isSave && !isStop && isFree)
                {
                    if (frame->width == 0)
                    {
                        return;
                    }
                    if (frame->height == 0)
                    {
                        return;
                    }
                    isSave = false;
                    SaveChangeJpeg(frame);
                }

            }
        }
    }

    public byte[] GetScreenshot()
    {
        if (isStop)
        {
            return null;
        }
        // Returns null when the decoder is stopped, not free, or has decoded no frame yet;
        // otherwise it encodes the current frame while holding obj.
        lock (obj)
        {
            if (!isStop && isFree)
            {
                if (frame->width == 0 || frame->height == 0)
                {
                    return null;
                }
                return GetChangeJpeg(frame);

            }
        }
        return null;
    }
    #endregion


    /// <summary>
    /// Set after the first present; from then on StartNoSupperHostRender may skip frames when the
    /// queue backs up.
    /// </summary>
    public bool isShowed = false;
    private int desWidth;
    private int desHelght;
    public long lastSendPts;
    public long lastRenderPts;
    public bool isGetBitmapComple;

    /// <summary>
    /// 带绘制的bitmap
    /// </summary>
    private SharpDX.Direct2D1.Bitmap lastBitmap;

    private D3DImageSourceSmall.WriteBitmap lastWriteBitmap;
    /// <summary>
    /// Main lock that serializes rendering, resizing, screenshots and Stop against each other.
    /// </summary>
    object obj = new object();

    public SharpDX.Direct3D11.Texture2D textureY;
    SharpDX.Direct3D11.Texture2D textureU;
    SharpDX.Direct3D11.Texture2D textureV;
    /// <summary>
    /// Data streams released through D3DImageSourceSmall.SafeRelease in Stop.
    /// </summary>
    SharpDX.DataStream dsY;
    SharpDX.DataStream dsU;
    SharpDX.DataStream dsV;
    SharpDX.DataBox dbY;
    SharpDX.DataBox dbU;
    SharpDX.DataBox dbV;
    SharpDX.Direct3D11.ShaderResourceView srvY;
    SharpDX.Direct3D11.ShaderResourceView srvU;
    SharpDX.Direct3D11.ShaderResourceView srvV;

    public void Stop()
    {
        lock (obj)
        {

            // isStop is set inside obj, so every method that re-checks isStop under the same lock
            // leaves the freed FFmpeg objects alone afterwards.
            Render.isDropSmall = true;
            isStop = true;
            if (isFirst)
            {
                TempConcurrentBuff.Clear();
            }
            ConcurrentBuff.Clear();
            DisposeImageSourceHost();
            if (lastBitmap != null)
            {
                // lastBitmap is disposed under its own lock, and any error from the disposal is
                // ignored.
                lock (lastBitmaplock)
                {
                    if (lastBitmap != null)
                    {
                        try
                        {
                            lastBitmap.Dispose();
                        }
                        catch (Exception)
                        {


                        }
                    }
                }
            }
            D3DImageSourceSmall.SafeRelease(dsY);
            D3DImageSourceSmall.SafeRelease(dsU);
            D3DImageSourceSmall.SafeRelease(dsV);
            // Native FFmpeg state is freed while obj is still held; the finalizer is suppressed
            // because cleanup has already run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
      
        
    }

    ~FfmpegDecoding()
    {

        // Finalizer path for an instance that was never stopped or disposed.
        Dispose(false);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The disposed flag makes Stop followed by Dispose, or repeated calls, release the native
        // state only once.
        if (!disposed)
        {
            
            // The decoder context, parser and both scaler contexts are released here; the frames
            // and the packet are unreferenced.
            ffmpeg.avcodec_close(c);
            ffmpeg.av_free(c);
            ffmpeg.av_parser_close(parser);
            ffmpeg.sws_freeContext(sws_context);
            ffmpeg.sws_freeContext(sws_contextTemp);
            // hframe exists only when Start attached the hardware device.
            if (isHard)
            {
               
                ffmpeg.av_frame_unref(hframe);
            }
            ffmpeg.av_frame_unref(frame);
            ffmpeg.av_frame_unref(pframe);
            
            if (pkt!=null)
            {
                ffmpeg.av_packet_unref(pkt);
            }
            disposed = true;
        }
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    private static string GetErrorMessage(int error)
    {
        // av_strerror writes the text into a 1024-byte stack buffer, which is read back as a
        // null-terminated ANSI string.
        var bufferSize = 1024;
        var buffer = stackalloc byte[bufferSize];
        ffmpeg.av_strerror(error, buffer, (ulong)bufferSize);
        var message = Marshal.PtrToStringAnsi((IntPtr)buffer);
        return message;
    }
}
