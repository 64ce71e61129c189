using System.Buffers.Binary;

namespace ValdeTec.ScrcpyNet
{
    /// <summary>
    /// it a touch etc message for the youself,how send touch etc
    /// </summary>
    public record UHIDInputControlMessage : IControlMessage
    {
        public ControlMessageType Type => ControlMessageType.UHIDInput;

        //an id indicate which device belone?
        public Int16 Id { get; set; }

        //input data
        public byte[] Data { get; set; }

        /// <summary>
        /// Same framing as UHIDCreate: type, id, length, then the input data; a null Data throws
        /// here.
        /// </summary>
        public Span<byte> ToBytes()
        {
            Span<byte> data = new byte[5 + Data.Length];

            data[0] = (byte)Type;
            BinaryPrimitives.WriteInt16BigEndian(data.Slice(1, 2), Id);
            // The length is written as Int16, so Data must be at most 32767 bytes.
            BinaryPrimitives.WriteInt16BigEndian(data.Slice(3, 2), (Int16)(Data.Length));
            Data.CopyTo(data[5..]);
            return data;
        }
    }
}
