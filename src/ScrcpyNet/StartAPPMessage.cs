/*
 * Encodes a two-byte message: the StartAPP type byte, then 1 when IsStart is true and 0 otherwise;
 * no other fields are sent.
 */
namespace ValdeTec.ScrcpyNet
{
    /// <summary>
    /// it a start app message
    /// </summary>
    public record StartAPPMessage : IControlMessage
    {
        public ControlMessageType Type => ControlMessageType.StartAPP;

        //which
        public bool IsStart { get; set; }

        public Span<byte> ToBytes()
        {
            Span<byte> data = new byte[1 + 1];

            data[0] = (byte)Type;
            data[1] = IsStart ? (byte)(1) : (byte)(0);
            return data;
        }
    }
}
