namespace ValdeTec.Api.Decode
{
    /// <summary>
    /// One encoded chunk of a phone's video stream. A negative Sort or PresentationTimeUs marks a
    /// restart of the stream.
    /// </summary>
    public class VideoStreamData
    {
        public long Sort { get; set; }

        public long PresentationTimeUs { get; set; }

        public byte[] Data { get; set; }
    }

    /// <summary>
    /// Pixel layout of a decoded frame.
    /// </summary>
    public enum FrameFormat
    {
        BGRA = 0,
    }
}
