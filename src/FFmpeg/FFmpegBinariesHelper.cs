using System;
using System.Collections.Generic;
using FFmpeg.AutoGen;
using ValdeTec.Tools;

namespace ValdeTec.FFmpeg
{
    /// <summary>
    /// What the loaded FFmpeg libraries offer.
    /// </summary>
    public static class FFmpegBinariesHelper
    {
        private static readonly Lazy<Dictionary<int, AVHWDeviceType>> hwDecoders = new(ListHWDecoders);

        /// <summary>
        /// The hardware device types of this FFmpeg build, keyed by their position in FFmpeg's
        /// list; empty when the libraries cannot be loaded.
        /// </summary>
        public static Dictionary<int, AVHWDeviceType> availableHWDecoders => hwDecoders.Value;

        private static Dictionary<int, AVHWDeviceType> ListHWDecoders()
        {
            var list = new Dictionary<int, AVHWDeviceType>();
            try
            {
                var type = AVHWDeviceType.AV_HWDEVICE_TYPE_NONE;
                while ((type = ffmpeg.av_hwdevice_iterate_types(type)) != AVHWDeviceType.AV_HWDEVICE_TYPE_NONE)
                {
                    list.Add(list.Count, type);
                }
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
            }
            return list;
        }
    }
}
