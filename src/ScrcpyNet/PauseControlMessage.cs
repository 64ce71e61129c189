namespace ValdeTec.ScrcpyNet
{
    /// <summary>
    /// it a pause or start message,only for pause audio or video stream
    /// </summary>
    public record PauseControlMessage : IControlMessage
    {
        public ControlMessageType Type => ControlMessageType.Pause;

        //which
        public bool IsPause { get; set; }

        /// <summary>
        /// Two bytes: type, then 1 when IsPause is set, otherwise 0.
        /// </summary>
        public Span<byte> ToBytes()
        {
            Span<byte> data = new byte[1 + 1];

            data[0] = (byte)Type;
            data[1] =IsPause? (byte)(1):(byte)(0);
            return data;
        }
    }
}
