/*
 * Wraps results in a UIResponse that carries a code, message, data and service code, and turns it
 * into JSON through JsonHelper. It also holds three static pools of D3D image sources, each a
 * ConcurrentQueue. A caller draws from a pool with GetD3DImageSource, returns a source with
 * ReleaseD3DImageSource, and empties the pool with Clear, which disposes every queued entry. The
 * pools mostly keep fewer than three released entries and dispose the rest, though the host pool
 * can grow past that when formats differ.
 */
using ValdeTec.Api.Decode;
using ValdeTec.Api.FFmpeg;
using ValdeTec.Model;
using ValdeTec.Tools;
using ValdeTec.Views.Pages;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows.Controls;

namespace ValdeTec
{
    public static class UICommonResponse
    {
        /// <summary>
        /// This extension works on any object: data goes into Data as is, and message defaults to
        /// an empty string rather than null.
        /// </summary>
        public static UIResponse ToUICommonResponse(this object data, UIResponseCode code, int serviceCode, string message = "")
        {
            return new() { Message = message, Code = code, Data = data, ServiceCode = serviceCode };
        }

        public static string ToJsonResponse(this UIResponse data)
        {
            return JsonHelper.ToJson(data);
        }
    }

    public enum UIResponseCode
    {
        Failed = 0,
        Success = 1,
        TokenError = 2
    }

    public class UIResponse
    {
        /// <summary>
        /// This is fixed JSON text, not built from SuccessModel, so it does not follow changes to
        /// the class; its ServiceCode is 0, while SuccessModel and Success use 202.
        /// </summary>
        public static string SuccessStr = "{\"Code\":1,\"Message\":null,\"Data\":null,\"ServiceCode\":0}";
        /// <summary>
        /// SuccessModel and FailModel are single shared instances with public setters, so assigning
        /// Message or Data on one changes what every later user sees.
        /// </summary>
        public static UIResponse SuccessModel = new() { Code = UIResponseCode.Success, ServiceCode = 202 };
        public static UIResponse FailModel = new() { Code = UIResponseCode.Failed };

        public UIResponseCode Code { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Because Data is dynamic, members read from it are bound at run time, and a wrong member
        /// name fails only then.
        /// </summary>
        public dynamic Data { get; set; }

        public int ServiceCode { get; set; }


        public static UIResponse Success(string message, object data = null) { return new() { Message = message, Code = UIResponseCode.Success, Data = data, ServiceCode = 202 }; }
        public static UIResponse Fail(string message, object data = null) { return new() { Message = message, Code = UIResponseCode.Failed, Data = data, ServiceCode = 0 }; }
    }


    public class D3DImageSourceFactory
    {
        private static ConcurrentQueue<D3DImageSourceSmall> D3DImageSourceSmallDic = new();

        private static object lockobj = new();

        public static void Clear()
        {
            // Count and TryDequeue are separate calls, so a failed TryDequeue simply sends the
            // loop back to check Count again.
            while (D3DImageSourceSmallDic.Count > 0)
            {
                if (D3DImageSourceSmallDic.TryDequeue(out D3DImageSourceSmall d3DImageSource))
                {
                    d3DImageSource.Dispose();
                }
            }
        }

        public static D3DImageSourceSmall GetD3DImageSource(int videoWidth, int videoHeight)
        {
            D3DImageSourceSmall d3DImageSource = null;
            // Disposed entries dequeued here are dropped from the pool without being put back.
            while (D3DImageSourceSmallDic.Count > 0)
            {
                if (D3DImageSourceSmallDic.TryDequeue(out D3DImageSourceSmall temp))
                {
                    if (!temp.isDisposed)
                    {
                        d3DImageSource = temp;
                        break;
                    }
                }
            }

            if (d3DImageSource != null && !d3DImageSource.isDisposed)
            {
                return d3DImageSource;
            }
            else
            {
                // videoWidth and videoHeight are used only to build a new source; a reused source
                // is returned as it was.
                return new D3DImageSourceSmall(videoWidth, videoHeight, false);
            }
        }

        public static void ReleaseD3DImageSource(D3DImageSourceSmall d3DImageSource)
        {
            // The source is kept only while fewer than two are queued; for example, with two
            // already queued, it is disposed instead. Unlike the other pools, this method does not
            // check for null first.
            if (D3DImageSourceSmallDic.Count < 2 && !d3DImageSource.isDisposed)
            {
                D3DImageSourceSmallDic.Enqueue(d3DImageSource);
            }
            else
            {
                d3DImageSource.Dispose();
            }
        }
    }

    public class D3DImageHostSourceFactory
    {
        private static ConcurrentQueue<D3DImageSourceSmallHost> D3DImageSourceSmallDic = new();

        private static object lockobj = new();

        public static void Clear()
        {
            while (D3DImageSourceSmallDic.Count > 0)
            {
                if (D3DImageSourceSmallDic.TryDequeue(out D3DImageSourceSmallHost d3DImageSource))
                {
                    d3DImageSource.Dispose();
                }
            }
        }

        public static D3DImageSourceSmallHost GetD3DImageSource(int videoWidth, int videoHeight, FrameFormat format)
        {
            D3DImageSourceSmallHost d3DImageSource = null;
            System.Collections.Generic.List<D3DImageSourceSmallHost> d3DImageSourceSmalls = new();
            while (D3DImageSourceSmallDic.Count > 0)
            {

                if (D3DImageSourceSmallDic.TryDequeue(out D3DImageSourceSmallHost temp))
                {
                    // An entry fits when it is live, at least as large in both dimensions and of
                    // the same format; for example, a pooled 1920x1080 source serves a 1280x720
                    // request of that format but not a 2560x1440 one.
                    if (!temp.isDisposed && temp.orivideoWidth >= videoWidth && temp.orivideoHeight >= videoHeight && temp.frameFormat == format)
                    {
                        d3DImageSource = temp;
                        return d3DImageSource;
                    }
                    else
                    {
                        d3DImageSourceSmalls.Add(temp);
                    }
                }
            }

            // This point is reached only when nothing fit: every dequeued entry, disposed ones
            // included, goes back in its old order before a new source is built.
            foreach (var item in d3DImageSourceSmalls)
            {
                D3DImageSourceSmallDic.Enqueue(item);
            }

            return new D3DImageSourceSmallHost(videoWidth, videoHeight, format);
        }

        public static void ReleaseD3DImageSource(D3DImageSourceSmallHost d3DImageSource)
        {
            if (d3DImageSource != null)
            {
                // The two-entry limit applies only when a queued entry already has this format.
                // Otherwise the source is queued whatever the count and even if disposed, so with
                // two format-A entries queued, a format-B release makes three.
                if (D3DImageSourceSmallDic.Any(x => x.frameFormat == d3DImageSource.frameFormat))
                {
                    if (D3DImageSourceSmallDic.Count < 2 && !d3DImageSource.isDisposed)
                    {
                        D3DImageSourceSmallDic.Enqueue(d3DImageSource);
                    }
                    else
                    {
                        d3DImageSource.Dispose();
                    }
                }
                else
                {
                    D3DImageSourceSmallDic.Enqueue(d3DImageSource);
                }
            }
        }
    }


    public class D3DImageHostRGBSourceFactory
    {
        private static ConcurrentQueue<D3DImageSourceSmallHWRGB> D3DImageSourceSmallDic = new();

        private static object lockobj = new();

        public static void Clear()
        {
            while (D3DImageSourceSmallDic.Count > 0)
            {
                if (D3DImageSourceSmallDic.TryDequeue(out D3DImageSourceSmallHWRGB d3DImageSource))
                {
                    d3DImageSource.Dispose();
                }
            }
        }

        public static D3DImageSourceSmallHWRGB GetD3DImageSource(int _videoWidth, int _videoHeight, HostDevicePage _hostDevicePage, TextBox _textBox1, double _titleHeight, bool _isFixed)
        {
            D3DImageSourceSmallHWRGB d3DImageSource = null;
            System.Collections.Generic.List<D3DImageSourceSmallHWRGB> d3DImageSourceSmalls = new();
            while (D3DImageSourceSmallDic.Count > 0)
            {

                if (D3DImageSourceSmallDic.TryDequeue(out D3DImageSourceSmallHWRGB temp))
                {
                    // The first live entry is taken whatever its size, then reset: currentangle
                    // goes to -1, it gets the new page, text box, title height and fixed flag, and
                    // SizeChangedHandle applies the requested size.
                    if (!temp.isDisposed)
                    {
                        temp.currentangle = -1;
                        temp.hostDevicePage = _hostDevicePage;
                        temp.textBox1 = _textBox1;
                        temp.titleHeight = _titleHeight;
                        temp.isFixed = _isFixed;
                        temp.SizeChangedHandle(_videoWidth, _videoHeight, true);
                        return temp;
                    }
                    else
                    {
                        d3DImageSourceSmalls.Add(temp);
                    }
                }
            }

            // The disposed entries are put back only when no live entry was found; otherwise those
            // dequeued before the live one are dropped.
            foreach (var item in d3DImageSourceSmalls)
            {
                D3DImageSourceSmallDic.Enqueue(item);
            }

            return new D3DImageSourceSmallHWRGB(_hostDevicePage, _textBox1, _titleHeight, _isFixed);
        }

        public static void ReleaseD3DImageSource(D3DImageSourceSmallHWRGB d3DImageSource)
        {
            if (d3DImageSource != null)
            {
                // Null is ignored; otherwise the same rule as the first pool (fewer than two
                // queued and not disposed) decides between queueing and disposing.
                if (D3DImageSourceSmallDic.Count < 2 && !d3DImageSource.isDisposed)
                {
                    D3DImageSourceSmallDic.Enqueue(d3DImageSource);
                }
                else
                {
                    d3DImageSource.Dispose();
                }
            }
        }
    }
}
