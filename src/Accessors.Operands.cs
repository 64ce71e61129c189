using System;

public partial class Accessors
{
    private sealed partial class SingleValue : AccessorBase
    {
        /// <summary>
        /// Adds in single precision: both operands are read through ToSingle, so a double operand
        /// is rounded to float first. For example, 1.5f + 2.25f gives a SingleValue of 3.75f.
        /// </summary>
        public static ValueBase Add(ValueBase left, ValueBase right, bool overflowCheck, bool dereference)
        {
            // With dereference set, each operand is replaced by what Deref returns before
            // conversion, and the left one is read before the right.
            ValueBase leftValue = dereference ? left.Deref() : left;
            float x = leftValue.ToSingle();
            ValueBase rightValue = dereference ? right.Deref() : right;
            float y = rightValue.ToSingle();
            return new SingleValue(x + y);
        }
        public override ushort ToUInt16()
        {
            // The cast truncates toward zero without an overflow check, so 3.75f reads as 3.
            return (ushort)floatValue;
        }
        public override float ToSingle()
        {
            return floatValue;
        }
        public override sbyte ToSByte()
        {
            return (sbyte)floatValue;
        }
    }

    private sealed partial class ArithmeticOps : AccessorBase
    {
        /// <summary>
        /// The single stored number that every conversion, Resolve and GetValue read, and that
        /// SetValue replaces.
        /// </summary>
        private double doubleValue;
        public static ValueBase Add(ValueBase left, ValueBase right, bool overflowCheck, bool dereference)
        {
            ValueBase leftValue = dereference ? left.Deref() : left;
            double x = leftValue.ToDouble();
            ValueBase rightValue = dereference ? right.Deref() : right;
            double y = rightValue.ToDouble();
            return new ArithmeticOps(x + y);
        }
        public override short ToInt16()
        {
            return (short)doubleValue;
        }
        public override double ToDouble()
        {
            return doubleValue;
        }
        public override char ToChar()
        {
            // Goes through ushort first because char is a 16-bit unsigned code unit, so 65.9
            // truncates to 65 and becomes 'A'.
            return (char)(ushort)doubleValue;
        }
        public override long ToInt64()
        {
            return (long)doubleValue;
        }
        public override ushort ToUInt16()
        {
            return (ushort)doubleValue;
        }
        public override int ToInt32()
        {
            return (int)doubleValue;
        }
        /// <summary>
        /// Subtracts right from left; the operands are read in the same order and with the same
        /// optional Deref as Add.
        /// </summary>
        public static ValueBase Subtract(ValueBase left, ValueBase right, bool overflowCheck, bool dereference)
        {
            ValueBase leftValue = dereference ? left.Deref() : left;
            double x = leftValue.ToDouble();
            ValueBase rightValue = dereference ? right.Deref() : right;
            double y = rightValue.ToDouble();
            return new ArithmeticOps(x - y);
        }
        public override nuint ToUIntPtr()
        {
            ulong result;
            // The pointer size decides the intermediate width, so on a 32-bit process the value is
            // cut to uint before it is widened into the ulong that UIntPtr takes.
            if (IntPtr.Size == 4)
            {
                result = (uint)doubleValue;
            }
            else
            {
                result = (ulong)doubleValue;
            }
            return new UIntPtr(result);
        }
        public override sbyte ToSByte()
        {
            return (sbyte)doubleValue;
        }
        /// <summary>
        /// Compares the two operands as doubles and returns the result as an Int32Value flag rather
        /// than a bool.
        /// </summary>
        public static ValueBase Compare(ValueBase left, ValueBase right, bool dereference)
        {
            ValueBase leftValue = dereference ? left.Deref() : left;
            double x = leftValue.ToDouble();
            ValueBase rightValue = dereference ? right.Deref() : right;
            double y = rightValue.ToDouble();
            int flags;
            // Equal gives 1 and left greater gives 32. Every other case gives 4, which includes
            // left less and any comparison involving NaN, because both == and > are false when
            // either side is NaN.
            if (x == y)
            {
                flags = 1;
            }
            else if (x > y)
            {
                flags = 32;
            }
            else
            {
                flags = 4;
            }
            return new Int32Value(flags);
        }
        public override void SetValue(object value)
        {
            // This is an unboxing cast, so the object must be a boxed double; a boxed int or float
            // throws InvalidCastException instead of being converted.
            doubleValue = (double)value;
        }
        public override object GetValue()
        {
            return doubleValue;
        }
        public override nint ToIntPtr()
        {
            long result;
            if (IntPtr.Size != 4)
            {
                result = (long)doubleValue;
            }
            else
            {
                result = (int)doubleValue;
            }
            return new IntPtr(result);
        }
        public override bool ToBoolean()
        {
            // Convert.ToBoolean on a double returns true for any nonzero value; 0.0 and -0.0 give
            // false.
            return Convert.ToBoolean(doubleValue);
        }
        public override ValueBase Resolve()
        {
            // Returns a separate instance, so a later SetValue on the copy leaves this one
            // unchanged.
            return new ArithmeticOps(doubleValue);
        }
        /// <summary>
        /// Converts to the requested type with checked casts, so NaN, infinities and values outside
        /// the target range throw OverflowException instead of wrapping; fractions are truncated,
        /// so 200.9 to Byte gives 200 while 300.0 throws.
        /// </summary>
        public override object ConvertTo(Type targetType, bool asUnsigned)
        {
            // IntPtr and UIntPtr are tested before the switch because Type.GetTypeCode reports
            // TypeCode.Object for them, which would otherwise reach the default branch.
            if (targetType == typeof(nint))
            {
                nint pointer = new IntPtr(checked((long)doubleValue));
                return pointer;
            }
            if (targetType == typeof(nuint))
            {
                return new UIntPtr(checked((ulong)doubleValue));
            }
            switch (Type.GetTypeCode(targetType))
            {
            case TypeCode.SByte:
                sbyte sbyteResult;
                // With asUnsigned the value must first fit in uint, so a negative number throws
                // there; for example -1.0 converts to -1 normally but throws when asUnsigned is
                // set, and only 0 to 127 succeed.
                if (!asUnsigned)
                {
                    sbyteResult = checked((sbyte)doubleValue);
                }
                else
                {
                    uint unsignedValue = checked((uint)doubleValue);
                    sbyteResult = checked((sbyte)unsignedValue);
                }
                return sbyteResult;
            case TypeCode.Byte:
                return checked((byte)doubleValue);
            case TypeCode.Int16:
                short shortResult;
                if (!asUnsigned)
                {
                    shortResult = checked((short)doubleValue);
                }
                else
                {
                    // The checked context covers both casts, so as with SByte this branch accepts
                    // only 0 to 32767 and throws for negative values.
                    shortResult = checked((short)(uint)doubleValue);
                }
                return shortResult;
            case TypeCode.UInt16:
                return checked((ushort)doubleValue);
            case TypeCode.Int32:
                return checked((int)doubleValue);
            case TypeCode.UInt32:
                return checked((uint)doubleValue);
            case TypeCode.Int64:
                return checked((long)doubleValue);
            case TypeCode.UInt64:
                return checked((ulong)doubleValue);
            // The stored double is returned as is; Single, Boolean, String and the other type
            // codes fall through to the exception.
            case TypeCode.Double:
                return doubleValue;
            default:
                throw new ArgumentException();
            }
        }
        public override uint ToUInt32()
        {
            return (uint)doubleValue;
        }
        public static ValueBase Negate(ValueBase operand)
        {
            double value = operand.ToDouble();
            return new ArithmeticOps(-value);
        }
        /// <summary>
        /// There is no overflow flag here; double division by zero does not throw but yields
        /// positive or negative infinity, or NaN for 0.0 / 0.0.
        /// </summary>
        public static ValueBase Divide(ValueBase left, ValueBase right, bool dereference)
        {
            ValueBase leftValue = dereference ? left.Deref() : left;
            double x = leftValue.ToDouble();
            ValueBase rightValue = dereference ? right.Deref() : right;
            double y = rightValue.ToDouble();
            return new ArithmeticOps(x / y);
        }
        public override ulong ToUInt64()
        {
            return (ulong)doubleValue;
        }
        /// <summary>
        /// Multiplies in double precision; a product too large for double becomes infinity rather
        /// than throwing.
        /// </summary>
        public static ValueBase Multiply(ValueBase left, ValueBase right, bool overflowCheck, bool dereference)
        {
            ValueBase leftValue = dereference ? left.Deref() : left;
            double x = leftValue.ToDouble();
            ValueBase rightValue = dereference ? right.Deref() : right;
            double y = rightValue.ToDouble();
            return new ArithmeticOps(x * y);
        }
        public override byte ToByte()
        {
            return (byte)doubleValue;
        }
        public override float ToSingle()
        {
            // Narrowing to float rounds to the nearest float, and values beyond the float range
            // become infinity.
            return (float)doubleValue;
        }
        /// <summary>
        /// Reports Double, matching the field type that GetValue returns boxed.
        /// </summary>
        public override TypeCode GetTypeCode()
        {
            return TypeCode.Double;
        }
    }

    private sealed partial class StringOperand : AccessorBase
    {
        private string stringValue;
        public override string ToString()
        {
            return stringValue;
        }
        public override object GetValue()
        {
            return stringValue;
        }
        public override ValueBase Resolve()
        {
            return new StringOperand(stringValue);
        }
        public override bool ToBoolean()
        {
            // Truth here means only that a string is present, so any non-null string counts as
            // true, including an empty one.
            return stringValue != null;
        }
        public override Type GetRuntimeType()
        {
            return typeof(string);
        }
        public override void SetValue(object value)
        {
            string text;
            // A null input is kept as null rather than passed to Convert.ToString, so ToBoolean
            // stays false after clearing.
            if (value == null)
            {
                text = null;
            }
            else
            {
                text = Convert.ToString(value);
            }
            stringValue = text;
        }
        public override TypeCode GetTypeCode()
        {
            // Reports Object even though GetRuntimeType returns typeof(string), so callers
            // switching on the type code treat this value as a non-primitive.
            return TypeCode.Object;
        }
    }

    private sealed class Int16Operand : ValueBase
    {
        private short shortValue;
        public override void SetValue(object value)
        {
            // Convert.ToInt16 parses strings and rounds fractional numbers to the nearest even
            // integer, and it throws OverflowException when the value is outside -32768 to 32767.
            shortValue = Convert.ToInt16(value);
        }
        public override int ToInt32()
        {
            return shortValue;
        }
        public override AccessorBase AsEmpty()
        {
            // Widens to a 32-bit Int32Value through ToInt32, so the sign is kept: -5 stays -5.
            return new Int32Value(ToInt32());
        }
        public override uint ToUInt32()
        {
            // The cast sign-extends, so -1 becomes 4294967295.
            return (uint)shortValue;
        }
        public override object GetValue()
        {
            return shortValue;
        }
        public override short ToInt16()
        {
            return shortValue;
        }
        public override ushort ToUInt16()
        {
            return (ushort)shortValue;
        }
        public override byte ToByte()
        {
            // Keeps only the low eight bits, so 300 becomes 44.
            return (byte)shortValue;
        }
        public override ValueBase Resolve()
        {
            return new Int16Operand(shortValue);
        }
        public override sbyte ToSByte()
        {
            return (sbyte)shortValue;
        }
        public Int16Operand(short value)
        {
            shortValue = value;
        }
    }

    private sealed class UInt16Operand : ValueBase
    {
        private ushort ushortValue;
        public override ValueBase Resolve()
        {
            return new UInt16Operand(ushortValue);
        }
        public override void SetValue(object value)
        {
            ushortValue = Convert.ToUInt16(value);
        }
        public override object GetValue()
        {
            return ushortValue;
        }
        public override byte ToByte()
        {
            return (byte)ushortValue;
        }
        public override AccessorBase AsEmpty()
        {
            return new Int32Value(ToInt32());
        }
        public override int ToInt32()
        {
            // Zero-extends, so 65535 stays 65535 as an int, while ToInt16 below reinterprets the
            // same bits as -1.
            return ushortValue;
        }
        public override uint ToUInt32()
        {
            return ushortValue;
        }
        public override short ToInt16()
        {
            return (short)ushortValue;
        }
        public override ushort ToUInt16()
        {
            return ushortValue;
        }
        public override sbyte ToSByte()
        {
            return (sbyte)ushortValue;
        }
        public UInt16Operand(ushort value)
        {
            ushortValue = value;
        }
    }

    private sealed class BoolOperand : ValueBase
    {
        private bool boolValue;
        public override int ToInt32()
        {
            // Maps true to 1 and false to 0, which AsEmpty then carries into the Int32Value it
            // builds.
            return boolValue ? 1 : 0;
        }
        public override object GetValue()
        {
            return boolValue;
        }
        public override AccessorBase AsEmpty()
        {
            return new Int32Value(ToInt32());
        }
        public override void SetValue(object value)
        {
            // Convert.ToBoolean accepts numbers (nonzero is true) and the strings "True" or
            // "False" in any letter case; other strings throw FormatException.
            boolValue = Convert.ToBoolean(value);
        }
        public override ValueBase Resolve()
        {
            return new BoolOperand(boolValue);
        }
        public override Type GetRuntimeType()
        {
            return typeof(bool);
        }
        public BoolOperand(bool value)
        {
            boolValue = value;
        }
    }

    private sealed class CharOperand : ValueBase
    {
        private char charValue;
        public override ushort ToUInt16()
        {
            return charValue;
        }
        public override AccessorBase AsEmpty()
        {
            return new Int32Value(ToInt32());
        }
        public override Type GetRuntimeType()
        {
            return typeof(char);
        }
        public override object GetValue()
        {
            return charValue;
        }
        public override ValueBase Resolve()
        {
            return new CharOperand(charValue);
        }
        public override uint ToUInt32()
        {
            return charValue;
        }
        public override byte ToByte()
        {
            // Takes only the low byte of the code unit, so a character above 255 loses its high
            // bits.
            return (byte)charValue;
        }
        public override sbyte ToSByte()
        {
            return (sbyte)charValue;
        }
        public override short ToInt16()
        {
            // Reinterprets the 16 bits as signed, so code units above 32767 come out negative.
            return (short)charValue;
        }
        public override int ToInt32()
        {
            return charValue;
        }
        public override void SetValue(object value)
        {
            charValue = Convert.ToChar(value);
        }
        public CharOperand(char value)
        {
            charValue = value;
        }
    }

    private sealed class ByteOperand : ValueBase
    {
        private byte byteValue;
        public override uint ToUInt32()
        {
            return byteValue;
        }
        public override int ToInt32()
        {
            return byteValue;
        }
        public override sbyte ToSByte()
        {
            // Reinterprets the bits as signed, so 200 becomes -56.
            return (sbyte)byteValue;
        }
        public override object GetValue()
        {
            return byteValue;
        }
        public override byte ToByte()
        {
            return byteValue;
        }
        public override short ToInt16()
        {
            return byteValue;
        }
        public override Type GetRuntimeType()
        {
            return typeof(byte);
        }
        public override ushort ToUInt16()
        {
            return byteValue;
        }
        public override void SetValue(object value)
        {
            byteValue = Convert.ToByte(value);
        }
        public override AccessorBase AsEmpty()
        {
            return new Int32Value(ToInt32());
        }
        public override ValueBase Resolve()
        {
            return new ByteOperand(byteValue);
        }
        public ByteOperand(byte value)
        {
            byteValue = value;
        }
    }

    private sealed class SByteOperand : ValueBase
    {
        private sbyte sbyteValue;
        public override int ToInt32()
        {
            return sbyteValue;
        }
        public override AccessorBase AsEmpty()
        {
            return new Int32Value(ToInt32());
        }
        public override ValueBase Resolve()
        {
            return new SByteOperand(sbyteValue);
        }
        public override void SetValue(object value)
        {
            sbyteValue = Convert.ToSByte(value);
        }
        public override short ToInt16()
        {
            return sbyteValue;
        }
        public override object GetValue()
        {
            return sbyteValue;
        }
        public override sbyte ToSByte()
        {
            return sbyteValue;
        }
        public override ushort ToUInt16()
        {
            // Sign-extends before wrapping, so -1 becomes 65535, and ToUInt32 below turns it into
            // 4294967295.
            return (ushort)sbyteValue;
        }
        public override uint ToUInt32()
        {
            return (uint)sbyteValue;
        }
        public override byte ToByte()
        {
            return (byte)sbyteValue;
        }
        public SByteOperand(sbyte value)
        {
            sbyteValue = value;
        }
    }

    private sealed partial class UInt32Operand : ValueBase
    {
        private uint uintValue;
        public override void SetValue(object value)
        {
            // Convert.ToUInt32 throws OverflowException for negative or too large inputs and
            // rounds fractional numbers to the nearest even integer before storing.
            uintValue = Convert.ToUInt32(value);
        }
    }
}
