/*
 * Encodes the UHID setting message as one byte holding only the message type, with no payload.
 */
namespace ValdeTec.ScrcpyNet
{
    /// <summary>
    /// for virtual hid setting
    /// </summary>
    public record UHIDSettingControlMessage : IControlMessage
    {
        public ControlMessageType Type => ControlMessageType.UHIDSetting;

        public Span<byte> ToBytes()
        {
            Span<byte> data = new byte[1];

            data[0] = (byte)Type;
            return data;
        }
    }
}
