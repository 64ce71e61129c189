/*
 * Builds HID reports for a virtual mouse with id 5, using the byte layout that
 * ScHidMouseReportDesc declares: one byte of button bits, then X, Y, vertical wheel and horizontal
 * pan as signed bytes. Click and motion input become UHIDInputControlMessage objects with a new
 * five-byte payload. Scroll input instead fills a caller-supplied HidInput and reports whether
 * anything was written. Every path maps button flags into the low five bits of byte 0 and limits
 * relative values to -127..127. GenerateOpen pairs the descriptor with the same id, and
 * GenerateClose fills in only the id.
 */
using System;

namespace ValdeTec.Api.ScrcpyNet
{
    internal class HidMouse
    {
        /// <summary>
        /// Payload length of every input report: the button byte plus four axis bytes.
        /// </summary>
        public const int ScHidMouseInputSize = 5;
        public const int ScHidIdMouse = 5;

        public struct HidOpen
        {
            public int HidId;
            public byte[] ReportDesc;
            public int ReportDescSize;
        }

        public struct HidInput
        {
            public int HidId;
            public byte[] Data;
            public int Size;
        }

        public struct HidClose
        {
            public int HidId;
        }

        public static readonly byte[] ScHidMouseReportDesc = new byte[]
        {
            0x05, 0x01, // Usage Page (Generic Desktop Ctrls)
            0x09, 0x02, // Usage (Mouse)
            0xA1, 0x01, // Collection (Application)
            0x09, 0x01, //   Usage (Pointer)
            0xA1, 0x00, //   Collection (Physical)
            0x05, 0x09, //     Usage Page (Button)
            0x19, 0x01, //     Usage Minimum (0x01)
            0x29, 0x05, //     Usage Maximum (0x05)
            0x15, 0x00, //     Logical Minimum (0)
            0x25, 0x01, //     Logical Maximum (1)
            0x95, 0x05, //     Report Count (5)
            0x75, 0x01, //     Report Size (1)
            0x81, 0x02, //     Input (Data,Var,Abs,No Wrap,Linear,Preferred State,No Null Position)
            0x95, 0x01, //     Report Count (1)
            0x75, 0x03, //     Report Size (3)
            0x81, 0x01, //     Input (Const,Array,Abs,No Wrap,Linear,Preferred State,No Null Position)
            0x05, 0x01, //     Usage Page (Generic Desktop Ctrls)
            0x09, 0x30, //     Usage (X)
            0x09, 0x31, //     Usage (Y)
            0x09, 0x38, //     Usage (Wheel)
            0x15, 0x81, //     Logical Minimum (-127)
            0x25, 0x7F, //     Logical Maximum (127)
            0x75, 0x08, //     Report Size (8)
            0x95, 0x03, //     Report Count (3)
            0x81, 0x06, //     Input (Data,Var,Rel,No Wrap,Linear,Preferred State,No Null Position)
            0x05, 0x0C, //     Usage Page (Consumer)
            0x0A, 0x38, 0x02, //     Usage (AC Pan)
            0x15, 0x81, //     Logical Minimum (-127)
            0x25, 0x7F, //     Logical Maximum (127)
            0x75, 0x08, //     Report Size (8)
            0x95, 0x01, //     Report Count (1)
            0x81, 0x06, //     Input (Data,Var,Rel,No Wrap,Linear,Preferred State,No Null Position)
            0xC0, //   End Collection
            0xC0 //     End Collection
        };

        /// <summary>
        /// Limits a relative value to the signed-byte range, so -300 becomes -127 and 300 becomes
        /// 127; -128 is never produced.
        /// </summary>
        private static sbyte Clamp(int value)
        {
            return (sbyte) Math.Clamp(value, -127, 127);
        }

        private static void ScHidMouseInputInit(ref HidInput hidInput)
        {
            // These literals match ScHidIdMouse and ScHidMouseInputSize, and the new array starts
            // zeroed.
            hidInput.HidId = 5;
            hidInput.Size = 5;
            hidInput.Data = new byte[5];
        }

        [Flags]
        public enum MouseButtonsState
        {
            None = 0,

            Left = 1 << 0,
            Right = 1 << 1,
            Middle = 1 << 2,
            X1 = 1 << 3,
            X2 = 1 << 4,
        }

        /// <summary>
        /// Each flag lands on the same bit it holds in the enum, so Left|Middle gives 0x05. Enum
        /// bits above X2 are dropped.
        /// </summary>
        private static byte ScHidButtonsFromButtonsState(MouseButtonsState buttonsState)
        {
            byte data = 0;
            if ((buttonsState & MouseButtonsState.Left) != 0)
                data |= 1 << 0;

            if ((buttonsState & MouseButtonsState.Right) != 0)
                data |= 1 << 1;

            if ((buttonsState & MouseButtonsState.Middle) != 0)
                data |= 1 << 2;

            if ((buttonsState & MouseButtonsState.X1) != 0)
                data |= 1 << 3;

            if ((buttonsState & MouseButtonsState.X2) != 0)
                data |= 1 << 4;

            return data;
        }

        public struct MouseClickEvent
        {
            public MouseButtonsState ButtonsState;
        }

        public static ValdeTec.ScrcpyNet.UHIDInputControlMessage GenerateInputFromClick(MouseButtonsState ButtonsState)
        {
            byte[] data = new byte[ScHidMouseInputSize];
            // With bytes 1 to 4 zero, this report changes only the button state, without any
            // movement or scroll.
            data[0] = ScHidButtonsFromButtonsState(ButtonsState);
            data[1] = 0; //X
            data[2] = 0; //Y
            data[3] = 0; //V
            data[4] = 0; //H

            return new ValdeTec.ScrcpyNet.UHIDInputControlMessage
            {
                Id = HidMouse.ScHidIdMouse,
                Data = data,
            };
        }

        public struct MouseMotionEvent
        {
            public MouseButtonsState ButtonsState;
            public int XRel;
            public int YRel;
        }

        public static ValdeTec.ScrcpyNet.UHIDInputControlMessage GenerateInputFromMotion(MouseButtonsState ButtonsState, int XRel, int YRel)
        {
            byte[] data = new byte[ScHidMouseInputSize];
            data[0] = ScHidButtonsFromButtonsState(ButtonsState);
            // Casting the clamped sbyte to byte keeps its two's-complement bits, so -5 is sent as
            // 0xFB and -300 is sent as 0x81.
            data[1] = (byte) Clamp(XRel); //X
            data[2] = (byte) Clamp(YRel); //Y
            data[3] = 0; //V
            data[4] = 0; //H

            return new ValdeTec.ScrcpyNet.UHIDInputControlMessage
            {
                Id = HidMouse.ScHidIdMouse,
                Data = data,
            };
        }

        public struct MouseScrollEvent
        {
            public int VScrollInt;
            public int HScrollInt;
        }

        public static bool GenerateInputFromScroll(ref HidInput hidInput, MouseScrollEvent evt)
        {
            // When both scroll values are zero, hidInput is left untouched and false tells the
            // caller there is nothing to send.
            if (evt.VScrollInt == 0 && evt.HScrollInt == 0)
                return false;

            ScHidMouseInputInit(ref hidInput);

            byte[] data = hidInput.Data;
            // Buttons are sent as 0 here, so a scroll report also reports no buttons held.
            data[0] = 0;
            data[1] = 0;
            data[2] = 0;
            data[3] = (byte) Clamp(evt.VScrollInt);
            data[4] = (byte) Clamp(evt.HScrollInt);

            return true;
        }

        public static void GenerateOpen(ref HidOpen hidOpen)
        {
            hidOpen.HidId = ScHidIdMouse;
            // The field refers to the shared static array itself, so any write through ReportDesc
            // changes the descriptor for later calls.
            hidOpen.ReportDesc = ScHidMouseReportDesc;
            hidOpen.ReportDescSize = ScHidMouseReportDesc.Length;
        }

        public static void GenerateClose(ref HidClose hidClose)
        {
            hidClose.HidId = ScHidIdMouse;
        }
    }
}
