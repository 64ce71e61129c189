using System.Buffers.Binary;

namespace ValdeTec.ScrcpyNet
{
    /// <summary>
    ///  for virtual hid onece time
    /// </summary>
    public record UHIDCreateControlMessage : IControlMessage
    {
        public ControlMessageType Type => ControlMessageType.UHIDCreate;

        //an id indicate which device belone?
        public Int16 Id { get; set; }

        //report desc data
        public byte[] Data { get; set; }

        /// <summary>
        /// Layout: type, id at 1, payload length at 3, payload from 5; an empty Data gives 5 bytes.
        /// </summary>
        public Span<byte> ToBytes()
        {
            Span<byte> data = new byte[5 + Data.Length];

            data[0] = (byte)Type;
            BinaryPrimitives.WriteInt16BigEndian(data.Slice(1, 2), Id);
            // The length prefix is two bytes, so Data must stay within Int16 range.
            BinaryPrimitives.WriteInt16BigEndian(data.Slice(3, 2), (Int16)(Data.Length));
            Data.CopyTo(data[5..]);
            return data;
        }
    }
}
