/*
 * Implements the evaluation-stack constants for 64-bit integers, single floats and double floats.
 * Each one holds a number and answers the As* requests by casting it. Static helpers read their
 * operands through those As* calls and wrap each result in a new constant, so no operand is ever
 * changed. For integers, isUnsigned selects the ulong view of the bits. For floats, it sends each
 * operand through AsValue() before it is read. The comparison helpers return an IntValue of 8 when
 * the operands are equal, 16 when the left one is greater and 2 in every other case.
 */
using System;

public partial class ILStackValues
{
    private sealed partial class Int64Constant : NumericValue
    {
        /// <summary>
        /// The shift count is masked to its low six bits, so 65 shifts by 1 and 64 shifts by 0. The
        /// unsigned path shifts the ulong view, which fills from the left with zeros. The signed
        /// path copies the sign bit instead. For example, -8 shifted by 1 gives -4 signed and
        /// 0x7FFFFFFFFFFFFFFC unsigned.
        /// </summary>
        public static ConvertibleValue ShiftRight(ConvertibleValue operand, ConvertibleValue shift, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong bits = operand.AsUInt64();
                int count = shift.AsInt32();
                return new Int64Constant((long)(bits >> (count & 63)));
            }

            long number = operand.AsInt64();
            int amount = shift.AsInt32();
            return new Int64Constant(number >> (amount & 63));
        }

        /// <summary>
        /// Converting long to double rounds once the magnitude passes 2^53, so 9007199254740993
        /// becomes 9007199254740992.
        /// </summary>
        public override double AsDouble()
        {
            return int64Value;
        }

        /// <summary>
        /// Only the low 32 bits are kept, so -1 becomes 4294967295.
        /// </summary>
        public override uint AsUInt32()
        {
            return (uint)int64Value;
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int64;
        }

        /// <summary>
        /// This reinterprets the two's-complement bits, so -1 becomes 18446744073709551615. The
        /// unsigned helpers depend on this to treat negative stored values as large values.
        /// </summary>
        public override ulong AsUInt64()
        {
            return (ulong)int64Value;
        }

        /// <summary>
        /// The unsigned view changes how negative values order. Comparing -1 with 1 yields 16 when
        /// isUnsigned is set, because max ulong is greater than 1, and yields 2 when signed. Equal
        /// operands give 8 either way.
        /// </summary>
        public static ConvertibleValue CompareTo(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                ulong first = left.AsUInt64();
                ulong second = right.AsUInt64();
                if (first == second)
                {
                    result = 8;
                }
                else if (first <= second)
                {
                    result = 2;
                }
                else
                {
                    result = 16;
                }
            }
            else
            {
                long first = left.AsInt64();
                long second = right.AsInt64();
                if (first == second)
                {
                    result = 8;
                }
                else if (first <= second)
                {
                    result = 2;
                }
                else
                {
                    result = 16;
                }
            }

            return new IntValue(result);
        }

        /// <summary>
        /// With isChecked set, an overflowing product throws OverflowException; otherwise it wraps.
        /// For example, unsigned 2^32 * 2^32 throws when checked and gives 0 when unchecked. The
        /// unsigned product is cast back to long with its bits unchanged.
        /// </summary>
        public static ConvertibleValue Multiply(ConvertibleValue left, ConvertibleValue right, bool isChecked, bool isUnsigned)
        {
            long product;
            if (isUnsigned)
            {
                ulong first = left.AsUInt64();
                ulong second = right.AsUInt64();
                ulong bits = isChecked ? checked(first * second) : first * second;
                product = (long)bits;
            }
            else
            {
                long first = left.AsInt64();
                long second = right.AsInt64();
                product = isChecked ? checked(first * second) : first * second;
            }

            return new Int64Constant(product);
        }

        public static ConvertibleValue BitwiseNot(ConvertibleValue operand)
        {
            return new Int64Constant(~operand.AsInt64());
        }

        /// <summary>
        /// A zero divisor throws DivideByZeroException from the division operator itself. The
        /// unsigned view can flip the sign of the result: -2 / 2 gives -1 signed, but unsigned it
        /// divides 18446744073709551614 and gives 9223372036854775807.
        /// </summary>
        public static ConvertibleValue Divide(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            long quotient;
            if (isUnsigned)
            {
                ulong dividend = left.AsUInt64();
                ulong divisor = right.AsUInt64();
                quotient = (long)(dividend / divisor);
            }
            else
            {
                long dividend = left.AsInt64();
                long divisor = right.AsInt64();
                quotient = dividend / divisor;
            }

            return new Int64Constant(quotient);
        }

        /// <summary>
        /// Converting long to float rounds once the magnitude passes 2^24, so 16777217 becomes
        /// 16777216.
        /// </summary>
        public override float AsSingle()
        {
            return int64Value;
        }

        public override long AsInt64()
        {
            return int64Value;
        }

        public static ConvertibleValue BitwiseXor(ConvertibleValue left, ConvertibleValue right)
        {
            long first = left.AsInt64();
            long second = right.AsInt64();
            return new Int64Constant(first ^ second);
        }

        public static ConvertibleValue Negate(ConvertibleValue operand)
        {
            long number = operand.AsInt64();
            return new Int64Constant(-number);
        }

        /// <summary>
        /// The count is masked the same way as in ShiftRight. Bits pushed past bit 63 are lost, and
        /// 1 shifted by 64 stays 1 because the count masks to 0.
        /// </summary>
        public static ConvertibleValue ShiftLeft(ConvertibleValue operand, ConvertibleValue shift)
        {
            long number = operand.AsInt64();
            int count = shift.AsInt32();
            return new Int64Constant(number << (count & 63));
        }

        /// <summary>
        /// Only the low 32 bits are kept, so 4294967301 (0x1_0000_0005) becomes 5.
        /// </summary>
        public override int AsInt32()
        {
            return (int)int64Value;
        }

        /// <summary>
        /// The address comes from AsNativeInt, so the pointer value follows that conversion.
        /// </summary>
        public override unsafe void* AsPointer()
        {
            nint pointer = AsNativeInt();
            return pointer.ToPointer();
        }

        public Int64Constant(long value)
        {
            int64Value = value;
        }
    }

    private sealed partial class SingleConstant : NumericValue
    {
        /// <summary>
        /// Holds the number. Within this type, only SetValue replaces it.
        /// </summary>
        private float value;

        public override ConvertibleValue Dereference()
        {
            // Returns a new holder with the same value, so later writes through
            // SetValue on either instance do not affect the other.
            return new SingleConstant(value);
        }

        public override object GetValue()
        {
            return value;
        }

        /// <summary>
        /// When isUnsigned is set, each operand is swapped for its AsValue() result before it is
        /// read as a float. Otherwise the operand's own AsSingle is used. Float overflow produces
        /// infinity, not an exception.
        /// </summary>
        public static ConvertibleValue Multiply(ConvertibleValue left, ConvertibleValue right, bool isChecked, bool isUnsigned)
        {
            ConvertibleValue firstSource = isUnsigned ? left.AsValue() : left;
            float first = firstSource.AsSingle();
            ConvertibleValue secondSource = isUnsigned ? right.AsValue() : right;
            float second = secondSource.AsSingle();
            return new SingleConstant(first * second);
        }

        /// <summary>
        /// Float division by zero does not throw: 1f / 0f gives +Infinity and 0f / 0f gives NaN.
        /// </summary>
        public static ConvertibleValue Divide(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            ConvertibleValue firstSource = isUnsigned ? left.AsValue() : left;
            float first = firstSource.AsSingle();
            ConvertibleValue secondSource = isUnsigned ? right.AsValue() : right;
            float second = secondSource.AsSingle();
            return new SingleConstant(first / second);
        }

        /// <summary>
        /// The width is chosen at run time from IntPtr.Size. A 4-byte process converts through uint
        /// and any other through ulong. These casts are unchecked and truncate toward zero, so 3.9f
        /// becomes 3.
        /// </summary>
        public override nuint AsUIntPtr()
        {
            ulong bits;
            if (IntPtr.Size != 4)
            {
                bits = (ulong)value;
            }
            else
            {
                bits = (uint)value;
            }

            return new UIntPtr(bits);
        }

        public override ushort AsUInt16()
        {
            // Truncation toward zero gives 65535 for 65535.5f. Unchecked float-to-integer casts
            // leave out-of-range results unspecified.
            return (ushort)value;
        }

        public static ConvertibleValue Negate(ConvertibleValue operand)
        {
            float number = operand.AsSingle();
            return new SingleConstant(-number);
        }

        public static ConvertibleValue Subtract(ConvertibleValue left, ConvertibleValue right, bool isChecked, bool isUnsigned)
        {
            ConvertibleValue firstSource = isUnsigned ? left.AsValue() : left;
            float first = firstSource.AsSingle();
            ConvertibleValue secondSource = isUnsigned ? right.AsValue() : right;
            float second = secondSource.AsSingle();
            return new SingleConstant(first - second);
        }

        public override double AsDouble()
        {
            return value;
        }

        /// <summary>
        /// Convert.ToBoolean returns true for any value other than zero, NaN included. Only 0 and
        /// -0 give false.
        /// </summary>
        public override bool AsBoolean()
        {
            return Convert.ToBoolean(value);
        }

        public override int AsInt32()
        {
            return (int)value;
        }

        public override char AsChar()
        {
            // The cast goes through ushort first, so 65.7f becomes 65 and then 'A'.
            return (char)(ushort)value;
        }

        /// <summary>
        /// A NaN operand fails both the equality test and the greater-than test, so any comparison
        /// involving NaN yields 2, the same code as "less".
        /// </summary>
        public static ConvertibleValue Compare(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            ConvertibleValue firstSource = isUnsigned ? left.AsValue() : left;
            float first = firstSource.AsSingle();
            ConvertibleValue secondSource = isUnsigned ? right.AsValue() : right;
            float second = secondSource.AsSingle();

            int result;
            if (first == second)
            {
                result = 8;
            }
            else if (first > second)
            {
                result = 16;
            }
            else
            {
                result = 2;
            }

            return new IntValue(result);
        }

        public override ulong AsUInt64()
        {
            return (ulong)value;
        }

        /// <summary>
        /// Every conversion here is checked. A value out of range, or NaN, throws OverflowException
        /// instead of wrapping. For example, 300f to Byte throws, while 3.9f to Byte gives 3.
        /// </summary>
        public override object ReadAs(Type targetType, bool isUnsigned)
        {
            if (targetType == typeof(nint))
            {
                // A 4-byte IntPtr constructed from a long throws OverflowException when the value
                // does not fit in 32 bits.
                long signedBits = checked((long)value);
                return new IntPtr(signedBits);
            }

            if (targetType == typeof(nuint))
            {
                ulong unsignedBits = checked((ulong)value);
                return new UIntPtr(unsignedBits);
            }

            switch (Type.GetTypeCode(targetType))
            {
                case TypeCode.SByte:
                    if (!isUnsigned)
                    {
                        return checked((sbyte)value);
                    }
                    else
                    {
                        // The unsigned path goes through uint first, so after truncation only 0 to
                        // 127 succeed. -1f throws at the uint step, and 200f passes that step but
                        // fails at sbyte.
                        uint widened = checked((uint)value);
                        return checked((sbyte)widened);
                    }
                case TypeCode.Byte:
                    return checked((byte)value);
                case TypeCode.Int16:
                    if (!isUnsigned)
                    {
                        return checked((short)value);
                    }
                    else
                    {
                        // This follows the same two-step rule as SByte, so only 0 to 32767
                        // succeed. 40000f fails at the short step.
                        uint widened = checked((uint)value);
                        return checked((short)widened);
                    }
                case TypeCode.UInt16:
                    return checked((ushort)value);
                case TypeCode.Int32:
                    return checked((int)value);
                case TypeCode.UInt32:
                    return checked((uint)value);
                case TypeCode.Int64:
                    return checked((long)value);
                case TypeCode.UInt64:
                    return checked((ulong)value);
            }

            // Any target not listed above throws ArgumentException. This includes Single,
            // Double and Boolean.
            throw new ArgumentException();
        }

        public override short AsInt16()
        {
            return (short)value;
        }

        public override float AsSingle()
        {
            return value;
        }

        /// <summary>
        /// Operands are routed the same way as in Multiply. Two values that differ greatly in size
        /// can lose the smaller one to float rounding: 16777216f + 1f stays 16777216f.
        /// </summary>
        public static ConvertibleValue Add(ConvertibleValue left, ConvertibleValue right, bool isChecked, bool isUnsigned)
        {
            ConvertibleValue firstSource = isUnsigned ? left.AsValue() : left;
            float first = firstSource.AsSingle();
            ConvertibleValue secondSource = isUnsigned ? right.AsValue() : right;
            float second = secondSource.AsSingle();
            return new SingleConstant(first + second);
        }

        public override uint AsUInt32()
        {
            return (uint)value;
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Single;
        }

        public override void SetValue(object boxed)
        {
            // Convert.ToSingle accepts any IConvertible, so a boxed int 3 becomes 3f. Null gives
            // 0.
            value = Convert.ToSingle(boxed);
        }

        /// <summary>
        /// The width comes from IntPtr.Size as in AsUIntPtr. The 4-byte path truncates through int,
        /// and any other truncates through long.
        /// </summary>
        public override nint AsNativeInt()
        {
            long bits;
            if (IntPtr.Size != 4)
            {
                bits = (long)value;
            }
            else
            {
                bits = (int)value;
            }

            return new IntPtr(bits);
        }

        public override byte AsByte()
        {
            return (byte)value;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)value;
        }

        public override long AsInt64()
        {
            // Truncation toward zero turns -2.7f into -2.
            return (long)value;
        }
    }

    private sealed partial class DoubleConstant : NumericValue
    {
        /// <summary>
        /// Holds the number. Within this type, only SetValue replaces it.
        /// </summary>
        private double doubleValue;

        /// <summary>
        /// Works like SingleConstant.Multiply but in double precision. When isUnsigned is set,
        /// operands go through AsValue() before AsDouble is read.
        /// </summary>
        public static ConvertibleValue Multiply(ConvertibleValue left, ConvertibleValue right, bool isChecked, bool isUnsigned)
        {
            ConvertibleValue firstSource = isUnsigned ? left.AsValue() : left;
            double first = firstSource.AsDouble();
            ConvertibleValue secondSource = isUnsigned ? right.AsValue() : right;
            double second = secondSource.AsDouble();
            return new DoubleConstant(first * second);
        }

        public override int AsInt32()
        {
            return (int)doubleValue;
        }

        public override void SetValue(object boxed)
        {
            // This is an unboxing cast, so the object must be a boxed double. A boxed float or int
            // throws InvalidCastException, and null throws NullReferenceException.
            // SingleConstant.SetValue instead converts through Convert.
            doubleValue = (double)boxed;
        }

        /// <summary>
        /// Only the branch order differs from SingleConstant.AsUIntPtr. A 4-byte IntPtr still
        /// converts through uint, and any other size through ulong.
        /// </summary>
        public override nuint AsUIntPtr()
        {
            ulong bits;
            if (IntPtr.Size == 4)
            {
                bits = (uint)doubleValue;
            }
            else
            {
                bits = (ulong)doubleValue;
            }

            return new UIntPtr(bits);
        }

        public override ushort AsUInt16()
        {
            return (ushort)doubleValue;
        }

        public override ulong AsUInt64()
        {
            return (ulong)doubleValue;
        }

        public override double AsDouble()
        {
            return doubleValue;
        }

        public override uint AsUInt32()
        {
            return (uint)doubleValue;
        }

        /// <summary>
        /// Routes operands like Multiply. Overflow produces infinity and no exception is thrown.
        /// </summary>
        public static ConvertibleValue Subtract(ConvertibleValue left, ConvertibleValue right, bool isChecked, bool isUnsigned)
        {
            ConvertibleValue firstSource = isUnsigned ? left.AsValue() : left;
            double first = firstSource.AsDouble();
            ConvertibleValue secondSource = isUnsigned ? right.AsValue() : right;
            double second = secondSource.AsDouble();
            return new DoubleConstant(first - second);
        }

        public static ConvertibleValue Negate(ConvertibleValue operand)
        {
            double number = operand.AsDouble();
            return new DoubleConstant(-number);
        }

        public override sbyte AsSByte()
        {
            return (sbyte)doubleValue;
        }

        public override bool AsBoolean()
        {
            // Returns true for any value other than zero, NaN included.
            return Convert.ToBoolean(doubleValue);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Double;
        }

        public override short AsInt16()
        {
            return (short)doubleValue;
        }

        /// <summary>
        /// The width comes from IntPtr.Size. The 4-byte path truncates through int, and any other
        /// truncates through long.
        /// </summary>
        public override nint AsNativeInt()
        {
            long bits;
            if (IntPtr.Size != 4)
            {
                bits = (long)doubleValue;
            }
            else
            {
                bits = (int)doubleValue;
            }

            return new IntPtr(bits);
        }

        /// <summary>
        /// Returns a separate holder, so a later SetValue on the copy or on the original leaves the
        /// other unchanged.
        /// </summary>
        public override ConvertibleValue Dereference()
        {
            return new DoubleConstant(doubleValue);
        }
    }
}
