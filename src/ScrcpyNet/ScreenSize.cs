namespace ValdeTec.ScrcpyNet
{
    /// <summary>
    /// Device screen size Width, Height
    /// </summary>
    public record ScreenSize
    {
        /// <summary>
        /// ushort keeps each dimension between 0 and 65535.
        /// </summary>
        public ushort Width;
        public ushort Height;
    }
}
