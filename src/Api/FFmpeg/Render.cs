/*
 * Runs the thumbnail render loop, drawing each enabled non-host device's latest decoded frame into
 * the shared small image source about once per SmallRreshRateInterval. Each pass takes one of
 * three paths: D3D11, either serial or fanned out through TaskProcessor2; D3D9; or a UI-thread
 * pass that writes through _d3dImageWrite. RefreshCanvas sets isRefresh and wakes the loop, so the
 * next pass clears the surface and redraws each device's last frame. Success counts from the
 * passes feed AddPts, which turns them into an FPS label once per second.
 */
using ValdeTec.Api.FFmpeg;
using ValdeTec.FFmpeg;
using ValdeTec.Views.Windows;
using System.Threading;
using System;
using System.Windows.Threading;

namespace ValdeTec.Api.FFmpeg
{
    public class Render
    {
        /// <summary>
        /// Paces the loop between passes; it auto-resets, so one RefreshCanvas call cuts exactly
        /// one wait short.
        /// </summary>
        private readonly static AutoResetEvent _waitHandle = new AutoResetEvent(false);
        /// <summary>
        /// While false, passes skip drawing, and device loops already running stop at the next
        /// non-host device.
        /// </summary>
        public static bool isDropSmall = true;
        /// <summary>
        /// Held around the small image surface for one whole pass in every path.
        /// </summary>
        public static object lockrender = new object();
        /// <summary>
        /// Successful RenderSmall calls since the current FPS window began, incremented by the
        /// render thread or by TaskProcessor2 workers.
        /// </summary>
        private static int successCount = 0;
        /// <summary>
        /// Device count of the latest pass; it is overwritten each pass, not summed.
        /// </summary>
        private static int totalCount = 0;
        /// <summary>
        /// Start of the current one-second FPS window.
        /// </summary>
        private static DateTime beginspanGlpbal = DateTime.UtcNow;
        /// <summary>
        /// Set by RefreshCanvas and cleared by the loop once a refresh pass has begun or finished,
        /// depending on the path.
        /// </summary>
        private static bool isRefresh = false;
        public Render()
        {
        }
        public static void CapturePush()
        {
            while (!MainWindow.isStop)
            {
                try
                {
                    int renderDeviceCount;
                    // The snapshot keeps one mode for the whole pass, while the live flag is read
                    // again later to spot a newer request.
                    bool currentIsRefresh = isRefresh;
                    if (PublicVar.D3DImageSourceSmall != null && isDropSmall)
                    {
                        // With no enabled devices and no pending refresh, nothing is drawn and the
                        // pass only waits.
                        if (currentIsRefresh || UIHandle.UIMasterControl.EnableDevice.Count > 0)
                        {
                            // isD3d9 selects the GPU paths, D3D11 when isD3D11Small is also set
                            // and D3D9 otherwise; when it is false, the frame is composed on the
                            // UI thread.
                            if (FfmpegDecoding.isD3d9)
                            {
                                // A continue inside this block still releases the lock when it
                                // leaves the block.
                                lock (lockrender)
                                {
                                    if (FfmpegDecoding.isD3D11Small)
                                    {
                                        // A true result lets the pass draw; false goes to the else
                                        // branch, which waits one interval and retries.
                                        if (PublicVar.D3DImageSourceSmall.CheckDeviceRemoved())
                                        {
                                            // Here the flag is cleared and the surface wiped
                                            // before drawing, so a RefreshCanvas call during this
                                            // pass sets isRefresh again and is seen at the end of
                                            // the pass.
                                            if (currentIsRefresh)
                                            {
                                                isRefresh = false;
                                                PublicVar.D3DImageSourceSmall.ClearD3d11();
                                            }
                                            bool success = false;
                                            renderDeviceCount = 0;
                                            // The setting "1" renders devices concurrently through
                                            // TaskProcessor2; any other value renders them one by
                                            // one on this thread.
                                            if (PublicVar.Setting.isSmallSpeed == "1")
                                            {
                                                foreach (var item in UIHandle.UIMasterControl.EnableDevice)
                                                {
                                                    PhoneControl localItem = item.Value;
                                                    if (!localItem.isHost && localItem.ffmpegDecoding != null)
                                                    {
                                                        renderDeviceCount++;
                                                        TaskProcessor2.Enqueue(() =>
                                                        {
                                                            // This is re-checked when the job actually runs, so
                                                            // queued work is dropped if rendering was switched
                                                            // off or a newer refresh arrived after queueing.
                                                            if (!isDropSmall || isRefresh)
                                                            {
                                                                return;
                                                            }
                                                            if (currentIsRefresh)
                                                            {
                                                                localItem.ffmpegDecoding.LastRender();
                                                            }
                                                            else
                                                            {
                                                                if (localItem.ffmpegDecoding.RenderSmall())
                                                                {
                                                                    success = true;
                                                                    successCount++;
                                                                }
                                                            }
                                                        });
                                                    }
                                                }
                                                totalCount = renderDeviceCount;
                                                // Blocks until every queued render has finished, so
                                                // EndD3d11 below never runs while a worker is still
                                                // drawing.
                                                TaskProcessor2.WaitAll();
                                            }
                                            else
                                            {
                                                renderDeviceCount = 0;
                                                foreach (var item in UIHandle.UIMasterControl.EnableDevice)
                                                {
                                                    if (!item.Value.isHost)
                                                    {
                                                        // Ends the serial loop early if rendering is
                                                        // switched off or a newer refresh is requested
                                                        // mid-pass.
                                                        if (!isDropSmall || isRefresh)
                                                        {
                                                            break;
                                                        }
                                                        if (item.Value.ffmpegDecoding != null)
                                                        {
                                                            renderDeviceCount++;
                                                            if (currentIsRefresh)
                                                            {
                                                                item.Value.ffmpegDecoding.LastRender();
                                                            }
                                                            else
                                                            {
                                                                if (item.Value.ffmpegDecoding.RenderSmall())
                                                                {
                                                                    success = true;
                                                                    successCount++;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                totalCount = renderDeviceCount;
                                            }
                                            // The surface is finished and shown only when at least
                                            // one device drew a new frame or this pass was a
                                            // refresh; otherwise the previous image stays on
                                            // screen.
                                            if (success | currentIsRefresh)
                                            {
                                                PublicVar.D3DImageSourceSmall.EndD3d11(currentIsRefresh);
                                                // A refresh requested during this pass skips EndUI,
                                                // AddPts and the wait, so the next pass starts at
                                                // once and redraws.
                                                if (isRefresh)
                                                {
                                                    continue;
                                                }
                                                // Invoke is synchronous: the loop blocks until EndUI
                                                // has run on the UI thread.
                                                PublicVar.DevicePage.Dispatcher.Invoke(() =>
                                                {
                                                    PublicVar.D3DImageSourceSmall.EndUI();
                                                });
                                            }
                                        }
                                        else
                                        {
                                            // Waits one interval, or until RefreshCanvas signals,
                                            // and retries without running AddPts.
                                            _waitHandle.WaitOne(MainWindow.SmallRreshRateInterval);
                                            Console.WriteLine("CheckDeviceRemoved");
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        // Begin is paired with EndD3d9 in the finally block, so
                                        // the surface is always ended even if a device render
                                        // throws.
                                        PublicVar.D3DImageSourceSmall.Begin();
                                        bool success = false;
                                        try
                                        {
                                        if (currentIsRefresh)
                                        {
                                            PublicVar.D3DImageSourceSmall.ClearD3d9();
                                        }
                                        renderDeviceCount = 0;
                                        foreach (var item in UIHandle.UIMasterControl.EnableDevice)
                                        {
                                            if (!item.Value.isHost)
                                            {
                                                // Only a change of isDropSmall ends this loop early;
                                                // isRefresh is cleared after the pass completes.
                                                if (!isDropSmall)
                                                {
                                                    break;
                                                }
                                                if (item.Value.ffmpegDecoding != null)
                                                {
                                                    renderDeviceCount++;
                                                    if (currentIsRefresh)
                                                    {
                                                        item.Value.ffmpegDecoding.LastRender();
                                                    }
                                                    else
                                                    {
                                                        if (item.Value.ffmpegDecoding.RenderSmall())
                                                        {
                                                            success = true;
                                                            successCount++;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        totalCount = renderDeviceCount;
                                        }
                                        finally
                                        {
                                            PublicVar.D3DImageSourceSmall.EndD3d9(true);
                                        }
                                        if (success | currentIsRefresh)
                                        {
                                            PublicVar.DevicePage.Dispatcher.Invoke(() =>
                                            {
                                                PublicVar.D3DImageSourceSmall.EndUI();
                                            });
                                        }
                                        if (currentIsRefresh)
                                        {
                                            isRefresh = false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Without D3D9 the whole pass runs inside Dispatcher.Invoke, so
                                // drawing happens on the UI thread while this loop thread waits
                                // for it.
                                PublicVar.DevicePage.Dispatcher.Invoke(() =>
                                {
                                    lock (lockrender)
                                    {
                                        // Lock and Unlock bracket the writes; Unlock sits in
                                        // finally, so the buffer is released even when a render
                                        // throws.
                                        PublicVar.D3DImageSourceSmall._d3dImageWrite.Lock();
                                        try
                                        {
                                        if (currentIsRefresh)
                                        {
                                            PublicVar.D3DImageSourceSmall.ClearCanverWrite();
                                        }
                                        renderDeviceCount = 0;
                                        foreach (var item in UIHandle.UIMasterControl.EnableDevice)
                                        {
                                            if (!item.Value.isHost)
                                            {
                                                if (!isDropSmall)
                                                {
                                                    break;
                                                }
                                                if (item.Value.ffmpegDecoding != null)
                                                {
                                                    renderDeviceCount++;
                                                    if (currentIsRefresh)
                                                    {
                                                        item.Value.ffmpegDecoding.LastRender();
                                                    }
                                                    else
                                                    {
                                                        if (item.Value.ffmpegDecoding.RenderSmall())
                                                        {
                                                            // This path keeps no success flag, and the dirty
                                                            // rectangle is added after every pass.
                                                            successCount++;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        totalCount = renderDeviceCount;
                                        if (currentIsRefresh)
                                        {
                                            isRefresh = false;
                                        }
                                        // Marks the whole image area dirty so the new pixels are
                                        // presented after Unlock.
                                        PublicVar.D3DImageSourceSmall._d3dImageWrite.AddDirtyRect(PublicVar.D3DImageSourceSmall.imageSourceRect);
                                        }
                                        finally
                                        {
                                            PublicVar.D3DImageSourceSmall._d3dImageWrite.Unlock();
                                        }
                                    }
                                });
                            }
                        }
                    }
                    // Runs after every completed pass, including passes that drew nothing, so the
                    // FPS window keeps advancing.
                    AddPts();
                    // The empty catch below lets the loop survive a failed pass, but a throw skips
                    // AddPts and this wait, so the next pass starts immediately.
                    _waitHandle.WaitOne(MainWindow.SmallRreshRateInterval);
                }
                catch (Exception ex)
                {
                }
            }
        }
        /// <summary>
        /// Once a second has passed, divides the window's successful renders by the latest pass's
        /// device count, which gives frames per second per device. For example, 4 devices and 118
        /// successes give integer 118 / 4 = 29, shown as FPS:29.
        /// </summary>
        static void AddPts()
        {
            if (PublicVar.Setting.isSmallFps == "1")
            {
                if ((DateTime.UtcNow - beginspanGlpbal).TotalMilliseconds >= 1000)
                {
                    if (successCount == 0 || totalCount == 0)
                    {
                        // A zero on either side shows FPS:0, which also avoids dividing by zero.
                        PublicVar.DevicePage.ViewModel.CountGlpbal = $"FPS:0";
                    }
                    else
                    {
                        int avg = successCount / totalCount;
                        PublicVar.DevicePage.ViewModel.CountGlpbal = $"FPS:{avg}";
                    }
                    successCount = 0;
                    totalCount = 0;
                    beginspanGlpbal = DateTime.UtcNow;
                }
            }
            else
            {
                // With the display off, the counters are zeroed every pass so they cannot grow;
                // the window start is left unchanged.
                successCount = 0;
                totalCount = 0;
            }
        }
        /// <summary>
        /// Safe to call from any thread, because it only sets the flag and wakes the loop; the
        /// clear and redraw happen on the render thread's next pass.
        /// </summary>
        public static void RefreshCanvas()
        {
            isRefresh = true;
            _waitHandle.Set();
        }
    }
}
