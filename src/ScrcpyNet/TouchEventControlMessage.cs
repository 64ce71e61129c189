/*
 * Packs a touch injection into a 32-byte big-endian frame: type, action, pointer id, point
 * coordinates, screen width and height, pressure, then the button mask written twice.
 */
using System.Buffers.Binary;
using ScrcpyNet;

namespace ValdeTec.ScrcpyNet
{
    /// <summary>
    /// this a touch,press,mode,unmode etc..
    /// </summary>
    public record TouchEventControlMessage : IControlMessage
    {
        public ControlMessageType Type => ControlMessageType.InjectTouchEvent;

        //0 or 1 0-up 1-other
        public AndroidMotionEventAction Action { get; set; }

        public int Buttons { get; set; }

        //like fat finger touch, -42 must need,see scrcpy src to know more
        public long PointerId { get; set; } = -42;

        public Position Position { get; set; } = new();

        public Span<byte> ToBytes()
        {
            // The size 32 is the last offset, 28, plus 4 bytes for the final Int32.
            byte[] data = new byte[32];
            var buffer = data.AsSpan();
            buffer[0] = (byte)this.Type;
            buffer[1] = (byte)this.Action;
            BinaryPrimitives.WriteInt64BigEndian(buffer.Slice(2, buffer.Length - 2), this.PointerId);
            BinaryPrimitives.WriteInt32BigEndian(buffer.Slice(10, buffer.Length - 10), this.Position.Point.X);
            BinaryPrimitives.WriteInt32BigEndian(buffer.Slice(14, buffer.Length - 14), this.Position.Point.Y);
            BinaryPrimitives.WriteUInt16BigEndian(buffer.Slice(18, buffer.Length - 18), this.Position.ScreenSize.Width);
            BinaryPrimitives.WriteUInt16BigEndian(buffer.Slice(20, buffer.Length - 20), this.Position.ScreenSize.Height);
            // Pressure is derived from the action: an up action gives 0 and any other action gives
            // 1, so 1 × 65535 is written as 0xFFFF and 0 as 0x0000.
            var pressure = this.Action == AndroidMotionEventAction.AMOTION_EVENT_ACTION_UP ? 0f : 1f;
            BinaryPrimitives.WriteUInt16BigEndian(buffer.Slice(22, buffer.Length - 22), (ushort)(pressure * ushort.MaxValue));
            BinaryPrimitives.WriteInt32BigEndian(buffer.Slice(24, buffer.Length - 24), this.Buttons);
            // The same Buttons value fills both bytes 24–27 and bytes 28–31, so the two fields
            // always match.
            BinaryPrimitives.WriteInt32BigEndian(buffer.Slice(28, buffer.Length - 28), this.Buttons);
            return buffer;
        }
    }
}
