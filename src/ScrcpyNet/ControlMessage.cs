using System.Buffers.Binary;

namespace ValdeTec.ScrcpyNet
{
    /// <summary>
    /// a message sent on the control socket to the phone-side server
    /// </summary>
    public interface IControlMessage
    {
        ControlMessageType Type { get; }

        Span<byte> ToBytes();
    }

    /// <summary>
    /// first byte of every control message; the scrcpy numbers where scrcpy has the message
    /// </summary>
    public enum ControlMessageType : byte
    {
        InjectTouchEvent = 2,
        InjectScrollEvent = 3,
        UHIDCreate = 12,
        UHIDInput = 13,
        StartAPP = 16,
        Pause = 18,
        UHIDSetting = 19,
    }

    /// <summary>
    /// a point on a screen of the given size
    /// </summary>
    public record Position
    {
        public Point Point { get; set; } = new();

        public ScreenSize ScreenSize { get; set; } = new();

        /// <summary>
        /// 12 bytes big-endian: x, y, width, height.
        /// </summary>
        public Span<byte> ToBytes()
        {
            Span<byte> data = new byte[12];
            BinaryPrimitives.WriteInt32BigEndian(data, Point.X);
            BinaryPrimitives.WriteInt32BigEndian(data[4..], Point.Y);
            BinaryPrimitives.WriteUInt16BigEndian(data[8..], ScreenSize.Width);
            BinaryPrimitives.WriteUInt16BigEndian(data[10..], ScreenSize.Height);
            return data;
        }
    }
}

namespace ScrcpyNet
{
    /// <summary>
    /// Android MotionEvent actions
    /// </summary>
    public enum AndroidMotionEventAction : byte
    {
        AMOTION_EVENT_ACTION_DOWN = 0,
        AMOTION_EVENT_ACTION_UP = 1,
        AMOTION_EVENT_ACTION_MOVE = 2,
    }
}
