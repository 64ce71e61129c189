/*
 * Checks the byte layouts that touch and scroll control messages serialize to. Each test builds a
 * message, calls ToBytes, and reads its fields back at fixed big-endian offsets. The helper At
 * fixes the screen size at 1080x2400, so the size fields always have known values.
 */
using System.Buffers.Binary;
using ScrcpyNet;
using ValdeTec.ScrcpyNet;
using Xunit;

namespace ValdeTec.Tests;

public class ControlMessageTests
{
    private static Position At(int x, int y) => new()
    {
        Point = new Point { X = x, Y = y },
        ScreenSize = new ScreenSize { Width = 1080, Height = 2400 },
    };

    [Fact]
    public void TouchSerializesToThe32ByteLayout()
    {
        var bytes = new TouchEventControlMessage
        {
            Action = AndroidMotionEventAction.AMOTION_EVENT_ACTION_DOWN,
            Buttons = 1,
            Position = At(300, 700),
        }.ToBytes().ToArray();

        // The 32 bytes add up as 1 type + 1 action + 8 at offset 2 + 4 x + 4 y + 2 width + 2
        // height + 2 at offset 22 + 4 + 4.
        Assert.Equal(32, bytes.Length);
        Assert.Equal((byte)ControlMessageType.InjectTouchEvent, bytes[0]);
        Assert.Equal(0, bytes[1]);
        Assert.Equal(-42L, BinaryPrimitives.ReadInt64BigEndian(bytes.AsSpan(2)));
        Assert.Equal(300, BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(10)));
        Assert.Equal(700, BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(14)));
        Assert.Equal(1080, BinaryPrimitives.ReadUInt16BigEndian(bytes.AsSpan(18)));
        Assert.Equal(2400, BinaryPrimitives.ReadUInt16BigEndian(bytes.AsSpan(20)));
        // For this down action the 16-bit field at offset 22 is all ones; the lift test below
        // expects 0 in the same place.
        Assert.Equal(ushort.MaxValue, BinaryPrimitives.ReadUInt16BigEndian(bytes.AsSpan(22)));
        Assert.Equal(1, BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(24)));
        Assert.Equal(1, BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(28)));
    }

    [Fact]
    public void LiftingTheFingerSendsNoPressure()
    {
        // No Position is set, so only the action byte and the field at offset 22 are checked.
        var bytes = new TouchEventControlMessage { Action = AndroidMotionEventAction.AMOTION_EVENT_ACTION_UP }.ToBytes();

        Assert.Equal(1, bytes[1]);
        Assert.Equal(0, BinaryPrimitives.ReadUInt16BigEndian(bytes[22..]));
    }

    [Fact]
    public void ScrollSerializesToThe21ByteLayout()
    {
        var bytes = new ScrollEventControlMessage
        {
            Position = At(5, 6),
            HorizontalScroll = 0,
            VerticalScroll = 1,
            Buttons = 2,
        }.ToBytes().ToArray();

        // The 21 bytes add up as 1 type + 4 x + 4 y + 2 width + 2 height + 2 horizontal + 2
        // vertical + 4 buttons.
        Assert.Equal(21, bytes.Length);
        Assert.Equal((byte)ControlMessageType.InjectScrollEvent, bytes[0]);
        Assert.Equal(5, BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(1)));
        Assert.Equal(6, BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(5)));
        Assert.Equal(1080, BinaryPrimitives.ReadUInt16BigEndian(bytes.AsSpan(9)));
        Assert.Equal(2400, BinaryPrimitives.ReadUInt16BigEndian(bytes.AsSpan(11)));
        // Both scroll amounts are read as signed 16-bit values.
        Assert.Equal(0, BinaryPrimitives.ReadInt16BigEndian(bytes.AsSpan(13)));
        Assert.Equal(1, BinaryPrimitives.ReadInt16BigEndian(bytes.AsSpan(15)));
        Assert.Equal(2, BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(17)));
    }
}
