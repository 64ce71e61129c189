/*
 * Decodes Opus audio packets with FFmpeg and plays them through NAudio. The constructor allocates
 * a parser, a packet, a frame and a single-threaded Opus decoder context, and throws if any of
 * them is missing. AddBuff sends each packet to the decoder and drains every frame it produces. On
 * the first frame, AddBuff builds a resampler to 16-bit stereo at 48 kHz and opens a WaveOutEvent
 * speaker fed by a BufferedWaveProvider. Converted bytes pass through a reusable unmanaged buffer
 * and are then copied into the provider. AddBuff and Stop share one lock, and Dispose(bool) frees
 * the speaker and FFmpeg objects only once, guarded by disposed.
 */
using FFmpeg.AutoGen;
using ValdeTec.Tools;
using NAudio.Wave;
using System;
using System.Runtime.InteropServices;

namespace ValdeTec.FFmpeg
{
    /// <summary>
    /// FFmpeg音频解码器
    /// </summary>
    public class FfmpegDecodingACC : IDisposable
    {
        /// <summary>
        /// Byte count of the current frame's converted output: output samples × 2 channels × 2
        /// bytes.
        /// </summary>
        private int data_size;
        private unsafe AVPacket* pkt;
        private unsafe AVCodecParserContext* parser;
        private unsafe AVCodecContext* c;
        private unsafe AVFrame* frame;
        private unsafe AVFrame* pframe;
        private unsafe SwrContext* convert;

        /// <summary>
        /// Lock shared by AddBuff and Stop, so native objects are never freed while a packet is
        /// being decoded.
        /// </summary>
        private object obj = new object();
        private bool isStop;
        /// <summary>
        /// Current capacity in bytes of audioBuffer; it only grows.
        /// </summary>
        private int readLen;
        /// <summary>
        /// Result of the last avcodec_send_packet; a negative value drops that packet.
        /// </summary>
        private int ret;
        /// <summary>
        /// True until the first frame is decoded; the resampler and speaker are built from that
        /// frame's own format.
        /// </summary>
        public bool is_first_time = true;


        public bool isFree = true;

        public unsafe FfmpegDecodingACC()
        {

            this.is_first_time = true;
            this.parser = ffmpeg.av_parser_init((int)AVCodecID.AV_CODEC_ID_OPUS);

            // Each allocation is checked in turn, and the first failure throws
            // ApplicationException from the constructor.
            if ((IntPtr)this.parser == IntPtr.Zero)
            {
                throw new ApplicationException("parser is null");
            }

            this.pkt = ffmpeg.av_packet_alloc();
            if ((IntPtr)this.pkt == IntPtr.Zero)
            {
                throw new ApplicationException("pkt is null");
            }

            this.frame = ffmpeg.av_frame_alloc();
            if ((IntPtr)this.frame == IntPtr.Zero)
            {
                throw new ApplicationException("frame is null");
            }

            this.pframe = null;

            AVCodec* codec = ffmpeg.avcodec_find_decoder(AVCodecID.AV_CODEC_ID_OPUS);
            this.c = ffmpeg.avcodec_alloc_context3(codec);
            if ((IntPtr)this.c == IntPtr.Zero)
            {
                throw new ApplicationException("c is null");
            }
            // The decoder context runs with one thread.
            this.c->thread_count = 1;

            // A null codec argument makes avcodec_open2 use the codec the context was allocated
            // with. A negative result becomes an exception carrying FFmpeg's error text.
            var result = ffmpeg.avcodec_open2(c, null, null);

            if (result < 0)
            {
                throw new ApplicationException(GetErrorMessage(result));
            }

        }

        /// <summary>
        /// Arguments are the output channel mask, format and rate, followed by the input ones.
        /// Returns false if the options cannot be set or no context results, and true once swr_init
        /// has been called.
        /// </summary>
        private unsafe bool InitConvert(int occ, AVSampleFormat osf, int osr, int icc, AVSampleFormat isf, int isr)
        {
            //音频格式转换
            convert = ffmpeg.swr_alloc();
            // The channel layouts come as masks; swr_alloc_set_opts2 sets them on the context.
            AVChannelLayout ocl, icl;
            ffmpeg.av_channel_layout_from_mask(&ocl, (ulong)occ);
            ffmpeg.av_channel_layout_from_mask(&icl, (ulong)icc);
            SwrContext* context = convert;
            if (ffmpeg.swr_alloc_set_opts2(&context, &ocl, osf, osr, &icl, isf, isr, 0, null) < 0 || (IntPtr)context == IntPtr.Zero)
            {
                return false;
            }
            // swr_alloc_set_opts2 writes the context through the pointer, so the field is updated
            // from the local copy.
            convert = context;
            ffmpeg.swr_init(this.convert);
            return true;
        }


        /// <summary>
        /// Sets isStop and frees everything under the lock, so any AddBuff call that is waiting or
        /// arrives later returns early.
        /// </summary>
        public void Stop()
        {
            lock (obj)
            {
                isStop = true;
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        private WaveOutEvent speaker = null;
        private BufferedWaveProvider _BWP;

        /// <summary>
        /// Unmanaged scratch buffer that receives swr_convert output; it is reallocated only when a
        /// frame needs more than readLen bytes.
        /// </summary>
        private nint audioBuffer;
        private unsafe byte* bufferPtr;
        /// <summary>
        /// The finalizer frees the same native objects as an explicit Dispose, since Dispose(bool)
        /// ignores its argument.
        /// </summary>
        ~FfmpegDecodingACC()
        {
            Dispose(false);
        }

        /// <summary>
        /// Holds 16, taken from the playback format on the first frame.
        /// </summary>
        private long BitsPerSample;

        /// <summary>
        /// Decodes one Opus packet and plays it: the samples are converted to 16-bit stereo at
        /// 48 kHz and queued on the speaker, which is opened with the first packet.
        /// </summary>
        public unsafe void AddBuff(byte[] data)
        {
            lock (obj)
            {
                // Null or empty packets are ignored, and after Stop or Dispose no decoder call is
                // made.
                if (isStop || disposed || data == null || data.Length == 0)
                {
                    return;
                }
                // The array is pinned only for the send, and the packet's pointer is cleared
                // afterwards. This way pkt never keeps an address that is no longer pinned.
                fixed (byte* ptr = data)
                {
                    pkt->data = ptr;
                    pkt->size = data.Length;
                    ret = ffmpeg.avcodec_send_packet(c, pkt);
                    pkt->data = null;
                    pkt->size = 0;
                }
                // A rejected packet is skipped; no frames are drained for it.
                if (ret < 0)
                {
                    return;
                }
                // Drains every frame the packet produced; the loop ends on the first nonzero
                // return, such as when more input is needed.
                while (ffmpeg.avcodec_receive_frame(c, frame) == 0)
                {
                    if (is_first_time)
                    {
                        // Cleared before setup, so the resampler and speaker are set up only once,
                        // even if InitConvert fails.
                        is_first_time = false;
                        // Input layout is chosen from the channel count: 1 channel maps to mono,
                        // and any other count maps to stereo. Input format and rate come from the
                        // frame as decoded.
                        if (!InitConvert((int)ffmpeg.AV_CH_LAYOUT_STEREO, AVSampleFormat.AV_SAMPLE_FMT_S16, 48000,
                            frame->ch_layout.nb_channels == 1 ? (int)ffmpeg.AV_CH_LAYOUT_MONO : (int)ffmpeg.AV_CH_LAYOUT_STEREO, (AVSampleFormat)frame->format, frame->sample_rate))
                        {
                            return;
                        }
                        var format = new WaveFormat(48000, 16, 2);
                        BitsPerSample = format.BitsPerSample;
                        // One second of 48 kHz 16-bit stereo is 48000 × 2 × 2 = 192000 bytes. When
                        // the buffer is full, new samples are discarded and no exception is
                        // thrown.
                        _BWP = new BufferedWaveProvider(format) { DiscardOnBufferOverflow = true, BufferDuration = TimeSpan.FromSeconds(1) };
                        speaker = new WaveOutEvent();
                        speaker.Init(_BWP);
                        speaker.Play();
                    }
                    // Upper bound on output samples for this input, including any delay held
                    // inside the resampler. For example, 960 input samples give about 960 outputs,
                    // so data_size is 960 × 4 = 3840 bytes.
                    int outSamples = ffmpeg.swr_get_out_samples(convert, frame->nb_samples);
                    data_size = outSamples * 2 * 2;
                    // The buffer grows and is never shrunk. If readLen is 1920 and a frame needs
                    // 3840 bytes, the old block is freed and a 3840-byte one allocated, while a
                    // later 1920-byte frame reuses that block.
                    if (audioBuffer == 0 || readLen < data_size)
                    {
                        if (audioBuffer != 0)
                        {
                            Marshal.FreeHGlobal(audioBuffer);
                        }
                        audioBuffer = Marshal.AllocHGlobal(data_size);
                        readLen = data_size;
                    }
                    bufferPtr = (byte*)audioBuffer;
                    byte* outPtr = bufferPtr;
                    // swr_convert returns samples written per channel, which can be fewer than
                    // outSamples; only that many are copied.
                    int converted = ffmpeg.swr_convert(convert, &outPtr, outSamples, frame->extended_data, frame->nb_samples);
                    if (converted > 0)
                    {
                        // For example, 960 converted samples become a 960 × 2 × 2 = 3840-byte
                        // array queued on the provider.
                        var samples = new byte[converted * 2 * 2];
                        Marshal.Copy(audioBuffer, samples, 0, samples.Length);
                        _BWP.AddSamples(samples, 0, samples.Length);
                    }
                }
            }
        }
        /// <summary>
        /// Releases the speaker before the FFmpeg objects, then sets disposed, so later calls and
        /// AddBuff skip all work.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (speaker != null)
                {
                    speaker.Stop();
                    speaker.Dispose();
                }

                // The context is closed first and then its memory released, and it is not touched
                // again after this.
                ffmpeg.avcodec_close(c);
                ffmpeg.av_free(c);

                ffmpeg.av_parser_close(parser);

                ffmpeg.av_frame_unref(frame);

                ffmpeg.av_frame_unref(pframe);

                // The packet is checked for null before it is unreferenced.
                if ((IntPtr)pkt != IntPtr.Zero)
                {
                    ffmpeg.av_packet_unref(pkt);
                }

                disposed = true;
            }
        }
        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Fills a 1024-byte stack buffer with FFmpeg's text for the error code and reads it as a
        /// null-terminated ANSI string.
        /// </summary>
        private static unsafe string GetErrorMessage(int error)
        {
            var bufferSize = 1024;
            var buffer = stackalloc byte[bufferSize];
            ffmpeg.av_strerror(error, buffer, (ulong)bufferSize);
            var message = Marshal.PtrToStringAnsi((IntPtr)buffer);
            return message;
        }

    }
}
