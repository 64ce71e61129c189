/*
 * Turns WPF key events into 8-byte HID keyboard input reports wrapped in UHIDInputControlMessage
 * objects. TranslateKey maps a Key to a scan code; codes 4 to 99 follow the HID keyboard usage
 * IDs. ScHidKeyboardEventFromKey records that key as down or up in a shared static array, then
 * rebuilds the whole report from every held non-modifier key plus a modifier byte taken from the
 * ModifierKeys argument. Because the held-key state is static and shared, each report reflects all
 * presses and releases seen so far, and a lock stops concurrent callers from interleaving updates.
 * SC_HID_KEYBOARD_REPORT_DESC describes the same layout the builder writes.
 */
using System;

namespace ValdeTec.ScrcpyNet
{
    using static ValdeTec.ScrcpyNet.HidKeyboard;
    using System.Windows.Input;

    /// <summary>
    /// All members that build reports are static, so every caller in the process shares one
    /// held-key table and one lock.
    /// </summary>
    internal class HidKeyboard
    {
        private const int SC_HID_KEYBOARD_Key = 102;

        /// <summary>
        /// The modifier constants are the bits of report byte 0, one per key, in the order of the
        /// descriptor's usages 224 to 231: left Control, Shift, Alt and GUI in bits 0 to 3, then
        /// the right-hand ones in bits 4 to 7.
        /// </summary>
        private const byte SC_HID_MOD_NONE = (byte)0;

        private const byte SC_HID_MOD_LEFT_CONTROL = (byte)1;

        private const byte SC_HID_MOD_LEFT_SHIFT = (byte)2;

        private const byte SC_HID_MOD_LEFT_ALT = (byte)4;

        private const byte SC_HID_MOD_LEFT_GUI = (byte)8;

        private const byte SC_HID_MOD_RIGHT_CONTROL = (byte)16;

        private const byte SC_HID_MOD_RIGHT_SHIFT = (byte)32;

        private const byte SC_HID_MOD_RIGHT_ALT = (byte)64;

        private const byte SC_HID_MOD_RIGHT_GUI = (byte)128;

        /// <summary>
        /// The layout is byte 0 for modifiers, byte 1 reserved, and bytes 2 to 7 for up to six key
        /// codes, 8 bytes in all. The report builder below writes these same values as literals, so
        /// a change here does not reach it.
        /// </summary>
        private const int SC_HID_KEYBOARD_INDEX_MODS = 0;

        private const int SC_HID_KEYBOARD_INDEX_Key = 2;

        private const int SC_HID_KEYBOARD_MAX_Key = 6;

        private const int SC_HID_KEYBOARD_EVENT_SIZE = 8;

        private const byte SC_HID_RESERVED = (byte)0;

        /// <summary>
        /// This value goes in all six key slots when more keys are held than the report can list.
        /// </summary>
        private const byte SC_HID_ERROR_ROLL_OVER = (byte)1;

        /// <summary>
        /// Describes one 8-byte input report and one 1-byte output report. The input is 8 one-bit
        /// modifier fields, one constant byte, and six 8-bit key slots with values 0 to 101. The
        /// output is 5 LED bits padded with 3 constant bits. The bytes that
        /// ScHidKeyboardEventFromKey writes must keep this order and size.
        /// </summary>
        public static byte[] SC_HID_KEYBOARD_REPORT_DESC = new byte[]
        {
            0x05, 0x01,        // Usage Page (Desktop),
            0x09, 0x06,        // Usage (Keyboard),
            0xA1, 0x01,        // Collection (Application),
            0x05, 0x07,        //     Usage Page (Key Codes);
            0x19, 0xE0,        //     Usage Minimum (224),
            0x29, 0xE7,        //     Usage Maximum (231),
            0x15, 0x00,        //     Logical Minimum (0),
            0x25, 0x01,        //     Logical Maximum (1),
            0x75, 0x01,        //     Report Size (1),
            0x95, 0x08,        //     Report Count (8),
            0x81, 0x02,        //     Input (Data, Variable, Absolute),
            0x75, 0x08,        //     Report Size (8),
            0x95, 0x01,        //     Report Count (1),
            0x81, 0x01,        //     Input (Constant),
            0x05, 0x08,        //     Usage Page (LEDs),
            0x19, 0x01,        //     Usage Minimum (1),
            0x29, 0x05,        //     Usage Maximum (5),
            0x75, 0x01,        //     Report Size (1),
            0x95, 0x05,        //     Report Count (5),
            0x91, 0x02,        //     Output (Data, Variable, Absolute),
            0x75, 0x03,        //     Report Size (3),
            0x95, 0x01,        //     Report Count (1),
            0x91, 0x01,        //     Output (Constant),
            0x05, 0x07,        //     Usage Page (Key Codes),
            0x19, 0x00,        //     Usage Minimum (0),
            0x29, 0x65,        //     Usage Maximum (101),
            0x15, 0x00,        //     Logical Minimum (0),
            0x25, 0x65,        //     Logical Maximum (101),
            0x75, 0x08,        //     Report Size (8),
            0x95, 0x06,        //     Report Count (6),
            0x81, 0x00,        //     Input (Data, Array),
            0xC0               // End Collection
        };


        /// <summary>
        /// Chooses whether ScHidKeyboardEventFromKey marks the key as held (Down) or released (Up)
        /// in the shared table.
        /// </summary>
        public enum ScAction
        {
            Down,
            Up
        }

        /// <summary>
        /// Each value is also an index into the held-key table, which has 108 entries, so no value
        /// may exceed 107.
        /// </summary>
        public enum ScScanCode
        {
            /// <summary>
            /// TranslateKey returns this for any key it does not map, and the report builder then
            /// returns null instead of a message.
            /// </summary>
            SC_SCANCODE_UNKNOWN = 0,
            SC_SCANCODE_A = 4,
            SC_SCANCODE_B = 5,
            SC_SCANCODE_C = 6,
            SC_SCANCODE_D = 7,
            SC_SCANCODE_E = 8,
            SC_SCANCODE_F = 9,
            SC_SCANCODE_G = 10,
            SC_SCANCODE_H = 11,
            SC_SCANCODE_I = 12,
            SC_SCANCODE_J = 13,
            SC_SCANCODE_K = 14,
            SC_SCANCODE_L = 15,
            SC_SCANCODE_M = 16,
            SC_SCANCODE_N = 17,
            SC_SCANCODE_O = 18,
            SC_SCANCODE_P = 19,
            SC_SCANCODE_Q = 20,
            SC_SCANCODE_R = 21,
            SC_SCANCODE_S = 22,
            SC_SCANCODE_T = 23,
            SC_SCANCODE_U = 24,
            SC_SCANCODE_V = 25,
            SC_SCANCODE_W = 26,
            SC_SCANCODE_X = 27,
            SC_SCANCODE_Y = 28,
            SC_SCANCODE_Z = 29,
            SC_SCANCODE_1 = 30,
            SC_SCANCODE_2 = 31,
            SC_SCANCODE_3 = 32,
            SC_SCANCODE_4 = 33,
            SC_SCANCODE_5 = 34,
            SC_SCANCODE_6 = 35,
            SC_SCANCODE_7 = 36,
            SC_SCANCODE_8 = 37,
            SC_SCANCODE_9 = 38,
            SC_SCANCODE_0 = 39,
            SC_SCANCODE_RETURN = 40,
            SC_SCANCODE_ESCAPE = 41,
            SC_SCANCODE_BACKSPACE = 42,
            SC_SCANCODE_TAB = 43,
            SC_SCANCODE_SPACE = 44,
            SC_SCANCODE_MINUS = 45,
            SC_SCANCODE_EQUALS = 46,
            SC_SCANCODE_LEFTBRACKET = 47,
            SC_SCANCODE_RIGHTBRACKET = 48,
            SC_SCANCODE_BACKSLASH = 49,
            SC_SCANCODE_NONUSHASH = 50,
            SC_SCANCODE_SEMICOLON = 51,
            SC_SCANCODE_APOSTROPHE = 52,
            SC_SCANCODE_GRAVE = 53,
            SC_SCANCODE_COMMA = 54,
            SC_SCANCODE_PERIOD = 55,
            SC_SCANCODE_SLASH = 56,
            SC_SCANCODE_CAPSLOCK = 57,
            SC_SCANCODE_F1 = 58,
            SC_SCANCODE_F2 = 59,
            SC_SCANCODE_F3 = 60,
            SC_SCANCODE_F4 = 61,
            SC_SCANCODE_F5 = 62,
            SC_SCANCODE_F6 = 63,
            SC_SCANCODE_F7 = 64,
            SC_SCANCODE_F8 = 65,
            SC_SCANCODE_F9 = 66,
            SC_SCANCODE_F10 = 67,
            SC_SCANCODE_F11 = 68,
            SC_SCANCODE_F12 = 69,
            SC_SCANCODE_PRINTSCREEN = 70,
            SC_SCANCODE_SCROLLLOCK = 71,
            SC_SCANCODE_PAUSE = 72,
            SC_SCANCODE_INSERT = 73,
            SC_SCANCODE_HOME = 74,
            SC_SCANCODE_PAGEUP = 75,
            SC_SCANCODE_DELETE = 76,
            SC_SCANCODE_END = 77,
            SC_SCANCODE_PAGEDOWN = 78,
            SC_SCANCODE_RIGHT = 79,
            SC_SCANCODE_LEFT = 80,
            SC_SCANCODE_DOWN = 81,
            SC_SCANCODE_UP = 82,
            SC_SCANCODE_NUMLOCK = 83,
            SC_SCANCODE_KP_DIVIDE = 84,
            SC_SCANCODE_KP_MULTIPLY = 85,
            SC_SCANCODE_KP_MINUS = 86,
            SC_SCANCODE_KP_PLUS = 87,
            SC_SCANCODE_KP_ENTER = 88,
            SC_SCANCODE_KP_1 = 89,
            SC_SCANCODE_KP_2 = 90,
            SC_SCANCODE_KP_3 = 91,
            SC_SCANCODE_KP_4 = 92,
            SC_SCANCODE_KP_5 = 93,
            SC_SCANCODE_KP_6 = 94,
            SC_SCANCODE_KP_7 = 95,
            SC_SCANCODE_KP_8 = 96,
            SC_SCANCODE_KP_9 = 97,
            SC_SCANCODE_KP_0 = 98,
            SC_SCANCODE_KP_PERIOD = 99,
            /// <summary>
            /// The modifier codes 100 to 107 are not the usages 224 to 231 that the descriptor
            /// lists for modifiers. The report loop keeps codes from 100 up out of the key slots,
            /// and modifiers reach the report only through byte 0.
            /// </summary>
            SC_SCANCODE_LCTRL = 100,
            SC_SCANCODE_LSHIFT = 101,
            SC_SCANCODE_LALT = 102,
            SC_SCANCODE_LGUI = 103,
            SC_SCANCODE_RCTRL = 104,
            SC_SCANCODE_RSHIFT = 105,
            SC_SCANCODE_RALT = 106,
            SC_SCANCODE_RGUI = 107,
        }

        /// <summary>
        /// Maps a WPF key to a scan code through early returns, one switch and a chain of ifs for
        /// the modifier keys; any key none of them match gives SC_SCANCODE_UNKNOWN.
        /// </summary>
        public static ScScanCode TranslateKey(Key key)
        {
            // Starts as UNKNOWN, so keys with no case below fall through and return 0.
            var ScancodeValue = ScScanCode.SC_SCANCODE_UNKNOWN;
            // Returns before the switch, so Return never reaches the case list.
            if (key == Key.Return)
            {
                return ScScanCode.SC_SCANCODE_RETURN;
            }

            if (key == Key.Enter)
            {
                return ScScanCode.SC_SCANCODE_KP_ENTER;
            }

            // The switch covers letters, digits, punctuation, function, navigation and keypad
            // keys; modifiers are handled after it.
            switch (key)
            {
                case Key.A:
                    ScancodeValue = ScScanCode.SC_SCANCODE_A;
                    break;
                case Key.B:
                    ScancodeValue = ScScanCode.SC_SCANCODE_B;
                    break;
                case Key.C:
                    ScancodeValue = ScScanCode.SC_SCANCODE_C;
                    break;
                case Key.D:
                    ScancodeValue = ScScanCode.SC_SCANCODE_D;
                    break;
                case Key.E:
                    ScancodeValue = ScScanCode.SC_SCANCODE_E;
                    break;
                case Key.F:
                    ScancodeValue = ScScanCode.SC_SCANCODE_F;
                    break;
                case Key.G:
                    ScancodeValue = ScScanCode.SC_SCANCODE_G;
                    break;
                case Key.H:
                    ScancodeValue = ScScanCode.SC_SCANCODE_H;
                    break;
                case Key.I:
                    ScancodeValue = ScScanCode.SC_SCANCODE_I;
                    break;
                case Key.J:
                    ScancodeValue = ScScanCode.SC_SCANCODE_J;
                    break;
                case Key.K:
                    ScancodeValue = ScScanCode.SC_SCANCODE_K;
                    break;
                case Key.L:
                    ScancodeValue = ScScanCode.SC_SCANCODE_L;
                    break;
                case Key.M:
                    ScancodeValue = ScScanCode.SC_SCANCODE_M;
                    break;
                case Key.N:
                    ScancodeValue = ScScanCode.SC_SCANCODE_N;
                    break;
                case Key.O:
                    ScancodeValue = ScScanCode.SC_SCANCODE_O;
                    break;
                case Key.P:
                    ScancodeValue = ScScanCode.SC_SCANCODE_P;
                    break;
                case Key.Q:
                    ScancodeValue = ScScanCode.SC_SCANCODE_Q;
                    break;
                case Key.R:
                    ScancodeValue = ScScanCode.SC_SCANCODE_R;
                    break;
                case Key.S:
                    ScancodeValue = ScScanCode.SC_SCANCODE_S;
                    break;
                case Key.T:
                    ScancodeValue = ScScanCode.SC_SCANCODE_T;
                    break;
                case Key.U:
                    ScancodeValue = ScScanCode.SC_SCANCODE_U;
                    break;
                case Key.V:
                    ScancodeValue = ScScanCode.SC_SCANCODE_V;
                    break;
                case Key.W:
                    ScancodeValue = ScScanCode.SC_SCANCODE_W;
                    break;
                case Key.X:
                    ScancodeValue = ScScanCode.SC_SCANCODE_X;
                    break;
                case Key.Y:
                    ScancodeValue = ScScanCode.SC_SCANCODE_Y;
                    break;
                case Key.Z:
                    ScancodeValue = ScScanCode.SC_SCANCODE_Z;
                    break;

                case Key.D1:
                    ScancodeValue = ScScanCode.SC_SCANCODE_1;
                    break;
                case Key.D2:
                    ScancodeValue = ScScanCode.SC_SCANCODE_2;
                    break;
                case Key.D3:
                    ScancodeValue = ScScanCode.SC_SCANCODE_3;
                    break;
                case Key.D4:
                    ScancodeValue = ScScanCode.SC_SCANCODE_4;
                    break;
                case Key.D5:
                    ScancodeValue = ScScanCode.SC_SCANCODE_5;
                    break;
                case Key.D6:
                    ScancodeValue = ScScanCode.SC_SCANCODE_6;
                    break;
                case Key.D7:
                    ScancodeValue = ScScanCode.SC_SCANCODE_7;
                    break;
                case Key.D8:
                    ScancodeValue = ScScanCode.SC_SCANCODE_8;
                    break;
                case Key.D9:
                    ScancodeValue = ScScanCode.SC_SCANCODE_9;
                    break;
                case Key.D0:
                    ScancodeValue = ScScanCode.SC_SCANCODE_0;
                    break;

                case Key.Escape:
                    ScancodeValue = ScScanCode.SC_SCANCODE_ESCAPE;
                    break;
                case Key.Back:
                    ScancodeValue = ScScanCode.SC_SCANCODE_BACKSPACE;
                    break;
                case Key.Tab:
                    ScancodeValue = ScScanCode.SC_SCANCODE_TAB;
                    break;
                case Key.Space:
                    ScancodeValue = ScScanCode.SC_SCANCODE_SPACE;
                    break;
                case Key.OemMinus:
                    ScancodeValue = ScScanCode.SC_SCANCODE_MINUS;
                    break;
                case Key.OemPlus:
                    ScancodeValue = ScScanCode.SC_SCANCODE_EQUALS;
                    break;
                case Key.OemOpenBrackets:
                    ScancodeValue = ScScanCode.SC_SCANCODE_LEFTBRACKET;
                    break;
                // Oem6, Oem5, Oem3, Oem1 and Oem2 are matched by their numbered names and mapped
                // to the bracket, backslash, grave, semicolon and slash codes.
                case Key.Oem6:
                    ScancodeValue = ScScanCode.SC_SCANCODE_RIGHTBRACKET;
                    break;
                case Key.Oem5:
                    ScancodeValue = ScScanCode.SC_SCANCODE_BACKSLASH;
                    break;
                case Key.Oem3:
                    ScancodeValue = ScScanCode.SC_SCANCODE_GRAVE;
                    break;
                case Key.Oem1:
                    ScancodeValue = ScScanCode.SC_SCANCODE_SEMICOLON;
                    break;
                case Key.OemQuotes:
                    ScancodeValue = ScScanCode.SC_SCANCODE_APOSTROPHE;
                    break;
                case Key.OemComma:
                    ScancodeValue = ScScanCode.SC_SCANCODE_COMMA;
                    break;
                case Key.OemPeriod:
                    ScancodeValue = ScScanCode.SC_SCANCODE_PERIOD;
                    break;
                case Key.Oem2:
                    ScancodeValue = ScScanCode.SC_SCANCODE_SLASH;
                    break;
                case Key.CapsLock:
                    ScancodeValue = ScScanCode.SC_SCANCODE_CAPSLOCK;
                    break;

                case Key.F1:
                    ScancodeValue = ScScanCode.SC_SCANCODE_F1;
                    break;
                case Key.F2:
                    ScancodeValue = ScScanCode.SC_SCANCODE_F2;
                    break;
                case Key.F3:
                    ScancodeValue = ScScanCode.SC_SCANCODE_F3;
                    break;
                case Key.F4:
                    ScancodeValue = ScScanCode.SC_SCANCODE_F4;
                    break;
                case Key.F5:
                    ScancodeValue = ScScanCode.SC_SCANCODE_F5;
                    break;
                case Key.F6:
                    ScancodeValue = ScScanCode.SC_SCANCODE_F6;
                    break;
                case Key.F7:
                    ScancodeValue = ScScanCode.SC_SCANCODE_F7;
                    break;
                case Key.F8:
                    ScancodeValue = ScScanCode.SC_SCANCODE_F8;
                    break;
                case Key.F9:
                    ScancodeValue = ScScanCode.SC_SCANCODE_F9;
                    break;
                case Key.F10:
                    ScancodeValue = ScScanCode.SC_SCANCODE_F10;
                    break;
                case Key.F11:
                    ScancodeValue = ScScanCode.SC_SCANCODE_F11;
                    break;
                case Key.F12:
                    ScancodeValue = ScScanCode.SC_SCANCODE_F12;
                    break;

                case Key.PrintScreen:
                    ScancodeValue = ScScanCode.SC_SCANCODE_PRINTSCREEN;
                    break;
                case Key.Scroll:
                    ScancodeValue = ScScanCode.SC_SCANCODE_SCROLLLOCK;
                    break;
                case Key.Pause:
                    ScancodeValue = ScScanCode.SC_SCANCODE_PAUSE;
                    break;
                case Key.Insert:
                    ScancodeValue = ScScanCode.SC_SCANCODE_INSERT;
                    break;
                case Key.Home:
                    ScancodeValue = ScScanCode.SC_SCANCODE_HOME;
                    break;
                case Key.PageUp:
                    ScancodeValue = ScScanCode.SC_SCANCODE_PAGEUP;
                    break;
                case Key.Delete:
                    ScancodeValue = ScScanCode.SC_SCANCODE_DELETE;
                    break;
                case Key.End:
                    ScancodeValue = ScScanCode.SC_SCANCODE_END;
                    break;
                case Key.PageDown:
                    ScancodeValue = ScScanCode.SC_SCANCODE_PAGEDOWN;
                    break;
                case Key.Right:
                    ScancodeValue = ScScanCode.SC_SCANCODE_RIGHT;
                    break;
                case Key.Left:
                    ScancodeValue = ScScanCode.SC_SCANCODE_LEFT;
                    break;
                case Key.Down:
                    ScancodeValue = ScScanCode.SC_SCANCODE_DOWN;
                    break;
                case Key.Up:
                    ScancodeValue = ScScanCode.SC_SCANCODE_UP;
                    break;

                case Key.NumLock:
                    ScancodeValue = ScScanCode.SC_SCANCODE_NUMLOCK;
                    break;
                // Keypad operators map to the keypad codes 84 to 87, unlike the keypad digits
                // below.
                case Key.Divide:
                    ScancodeValue = ScScanCode.SC_SCANCODE_KP_DIVIDE;
                    break;
                case Key.Multiply:
                    ScancodeValue = ScScanCode.SC_SCANCODE_KP_MULTIPLY;
                    break;
                case Key.Subtract:
                    ScancodeValue = ScScanCode.SC_SCANCODE_KP_MINUS;
                    break;
                case Key.Add:
                    ScancodeValue = ScScanCode.SC_SCANCODE_KP_PLUS;
                    break;

                // Keypad digits are sent as the top-row digit codes, so NumPad1 gives 30, the same
                // as D1, not 89.
                case Key.NumPad1:
                    ScancodeValue = ScScanCode.SC_SCANCODE_1;
                    break;
                case Key.NumPad2:
                    ScancodeValue = ScScanCode.SC_SCANCODE_2;
                    break;
                case Key.NumPad3:
                    ScancodeValue = ScScanCode.SC_SCANCODE_3;
                    break;
                case Key.NumPad4:
                    ScancodeValue = ScScanCode.SC_SCANCODE_4;
                    break;
                case Key.NumPad5:
                    ScancodeValue = ScScanCode.SC_SCANCODE_5;
                    break;
                case Key.NumPad6:
                    ScancodeValue = ScScanCode.SC_SCANCODE_6;
                    break;
                case Key.NumPad7:
                    ScancodeValue = ScScanCode.SC_SCANCODE_7;
                    break;
                case Key.NumPad8:
                    ScancodeValue = ScScanCode.SC_SCANCODE_8;
                    break;
                case Key.NumPad9:
                    ScancodeValue = ScScanCode.SC_SCANCODE_9;
                    break;
                case Key.NumPad0:
                    ScancodeValue = ScScanCode.SC_SCANCODE_0;
                    break;

                // The keypad decimal key is sent as the main-row period code 55, not KP_PERIOD.
                case Key.Decimal:
                    ScancodeValue = ScScanCode.SC_SCANCODE_PERIOD;
                    break;
            }

            // None of these keys appears in the switch, so ScancodeValue is still UNKNOWN when one
            // of these checks matches. Each check sets one code from 100 to 107.
            if (key == Key.LeftCtrl)
            {
                ScancodeValue = ScScanCode.SC_SCANCODE_LCTRL;
            }
            if (key == Key.LeftShift)
            {
                ScancodeValue = ScScanCode.SC_SCANCODE_LSHIFT;
            }
            if (key == Key.LeftAlt)
            {
                ScancodeValue = ScScanCode.SC_SCANCODE_LALT;
            }
            if (key == Key.LWin)
            {
                ScancodeValue = ScScanCode.SC_SCANCODE_LGUI;
            }

            if (key == Key.RightCtrl)
            {
                ScancodeValue = ScScanCode.SC_SCANCODE_RCTRL;
            }
            if (key == Key.RightShift)
            {
                ScancodeValue = ScScanCode.SC_SCANCODE_RSHIFT;
            }
            if (key == Key.RightAlt)
            {
                ScancodeValue = ScScanCode.SC_SCANCODE_RALT;
            }
            if (key == Key.RWin)
            {
                ScancodeValue = ScScanCode.SC_SCANCODE_RGUI;
            }

            return ScancodeValue;
        }

        /// <summary>
        /// An 8-byte buffer that ScHidKeyboardEventInit clears; the report builder makes a new
        /// array on each call and does not touch this buffer.
        /// </summary>
        private static byte[] hidEvent = new byte[8];

        /// <summary>
        /// One held flag per scan code value, indexed by the enum value, 0 to 107. A key stays in
        /// every later report until an Up event for it arrives, because nothing else clears these
        /// flags.
        /// </summary>
        private static bool[] hid = new bool[108];

        /// <summary>
        /// Guards the held-key table so that one call's update and its scan over the table happen
        /// as a single step.
        /// </summary>
        private static object objl = new object();

        /// <summary>
        /// Zeroes all 8 bytes of the shared buffer, which as a report means no modifiers and no
        /// keys.
        /// </summary>
        public static void ScHidKeyboardEventInit()
        {
            hidEvent[0] = (byte)0;
            hidEvent[1] = (byte)0;
            for (int i = 2; i < 8; i++)
            {
                hidEvent[i] = (byte)0;
            }
        }

        /// <summary>
        /// Each flag sets its left-hand modifier bit, so a combination of flags sets several bits,
        /// and None gives 0.
        /// </summary>
        private static byte ScHidModFromSdlKeyMod(ModifierKeys mod)
        {
            // WPF's ModifierKeys uses Alt = 1, Control = 2, Shift = 4 and Windows = 8, so the bits
            // are reordered here. For example, Control alone (2) returns 1, and Control|Shift (6)
            // matches no case and gives 1|2 = 3. Only left-hand modifier bits are ever produced.
            switch (mod)
            {
                case ModifierKeys.Control:
                    return 1;
                case ModifierKeys.Shift:
                    return 2;
                case ModifierKeys.Alt:
                    return 4;
                case ModifierKeys.Windows:
                    return 8;
            }

            byte combined = SC_HID_MOD_NONE;
            if ((mod & ModifierKeys.Control) != 0) combined |= SC_HID_MOD_LEFT_CONTROL;
            if ((mod & ModifierKeys.Shift) != 0) combined |= SC_HID_MOD_LEFT_SHIFT;
            if ((mod & ModifierKeys.Alt) != 0) combined |= SC_HID_MOD_LEFT_ALT;
            if ((mod & ModifierKeys.Windows) != 0) combined |= SC_HID_MOD_LEFT_GUI;
            return combined;
        }

        /// <summary>
        /// True only for codes 100 to 107; for example LSHIFT (101) gives true and KP_PERIOD (99)
        /// gives false.
        /// </summary>
        public bool ScancodeIsModifier(ScScanCode scancode)
        {
            return scancode >= ScScanCode.SC_SCANCODE_LCTRL && scancode <= ScScanCode.SC_SCANCODE_RGUI;
        }

        /// <summary>
        /// Updates the held state of one key and returns a complete snapshot report of all held
        /// keys, or null for NumLock and unmapped keys. A null result leaves the held-key table
        /// unchanged.
        /// </summary>
        public static UHIDInputControlMessage ScHidKeyboardEventFromKey(Key Scancode, ModifierKeys ModsState, ScAction Action)
        {
            // Both the update and the scan of the static table run inside this lock, so two
            // threads cannot build a report from a half-updated table.
            lock (objl)
            {
                // NumLock is rejected before translation, so it is never recorded as held and
                // never yields a report.
                if (Scancode == Key.NumLock)
                {
                    return null;
                }

                var ScancodeValue = TranslateKey(Scancode);

                if (ScancodeValue == ScScanCode.SC_SCANCODE_UNKNOWN)
                {
                    return null;
                }

                // A new array for each call, so each returned message owns its Data and later
                // calls do not change it. Byte 1 stays 0 as the reserved byte.
                byte[] b = new byte[8];
                b[0] = (byte)0;
                b[1] = (byte)0;

                // Byte 0 comes from the ModsState argument, not from the held modifier flags in
                // the table.
                var mods = ScHidModFromSdlKeyMod(ModsState);

                int ScancodeValueIndex = (int)ScancodeValue;

                // Every enum value is at most 107, so this holds for all translated keys. Repeated
                // Down events for the same key set the same flag, so a key is never listed twice.
                if (ScancodeValueIndex < hid.Length)
                {
                    hid[ScancodeValueIndex] = (Action == ScAction.Down);
                }

                b[0] = (byte)mods;

                // Scans indexes in ascending order, so key slots are filled in scan-code order,
                // not in press order. For example, holding B (5) after A (4) gives bytes 2 and 3 =
                // 4, 5.
                var keysCount = 0;
                for (var i = 0; i < hid.Length; i++)
                {
                    // Skips flags that are off and all modifier codes from 100 up, so only codes 4
                    // to 99 go into the key slots, inside the descriptor's range of 0 to 101.
                    if (!hid[i] || i >= (int)ScScanCode.SC_SCANCODE_LCTRL)
                    {
                        continue;
                    }

                    // This is reached only when a seventh held key is found. For example, with A
                    // to F (4 to 9) held, bytes 2 to 7 are 4 to 9; adding G sets all six to 1 and
                    // stops the scan.
                    if (keysCount >= 6)
                    {
                        for (int j = 0; j < 6; j++)
                        {
                            b[2 + j] = (byte)1;
                        }
                        break;
                    }

                    // Unused slots keep their 0, so after an Up with no other keys held, bytes 2
                    // to 7 are all zero, which reports every key as released.
                    b[2 + keysCount] = (byte)i;
                    keysCount++;
                }

                // The message carries the 8-byte report just built as its Data.
                UHIDInputControlMessage uHIDInputControlMessage = new UHIDInputControlMessage
                {
                    Id = 5,
                    Data = b,
                };
                return uHIDInputControlMessage;
            }
        }
    }
}
