/*
 * Serializes a scroll injection into a fixed 21-byte big-endian frame: the type byte, a 12-byte
 * slot for the position, two 16-bit scroll amounts and a 32-bit button mask.
 */
namespace ValdeTec.ScrcpyNet
{
    /// <summary>
    /// a scroll event
    /// </summary>
    public record ScrollEventControlMessage : IControlMessage
    {
        public ControlMessageType Type => ControlMessageType.InjectScrollEvent;

        //fake one
        public Position Position { get; set; } = new();

        //scroll
        public Int16 HorizontalScroll { get; set; }

        //scroll
        public Int16 VerticalScroll { get; set; }

        public Int32 Buttons { get; set; }

        public Span<byte> ToBytes()
        {
            Span<byte> data = new byte[1 + 12 + 2 + 2 + 4];
            data[0] = (byte)Type;
            Position.ToBytes().CopyTo(data[1..]);
            byte[] HS = BitConverter.GetBytes(HorizontalScroll);
            byte[] VS = BitConverter.GetBytes(VerticalScroll);
            // BitConverter yields host byte order, so on little-endian hosts the bytes are
            // reversed to big-endian; a HorizontalScroll of 1 is written as 00 01.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(HS);
                Array.Reverse(VS);
            }
            HS.CopyTo(data.Slice(13, 2));
            VS.CopyTo(data.Slice(15, 2));
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(data[17..], Buttons);
            return data;
        }
    }
}
