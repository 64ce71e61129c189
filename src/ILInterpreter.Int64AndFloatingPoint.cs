/*
 * Provides the 64-bit integer, single and double values an IL interpreter works on, each deriving
 * from NumericValue. Static operators such as Add, Subtract, Multiply, Divide, Remainder, shifts,
 * bitwise operations, Negate and Compare read two ConvertibleValue operands through their As*
 * conversions, compute in the target width and wrap the result in a new constant of that class.
 * For Int64Constant the isUnsigned flag switches to ulong arithmetic on the same bit pattern,
 * while the floating point classes instead read operands through AsValue when it is set. The As*
 * overrides convert the stored field with explicit C# casts.
 */
#pragma warning disable CS8605 // 取消装箱可能出现空引用。
#pragma warning disable CS8604 // 引用类型参数可能为 null。
#pragma warning disable CS8603 // 可能返回 null 引用。
#pragma warning disable CS8602 // 解引用可能出现空引用。
#pragma warning disable CS8625 // 无法将 null 字面量转换为非 null 的引用类型。
#pragma warning disable IDE1006 // 命名样式
#pragma warning disable CS8618 // 退出构造函数时，不可为 null 的字段必须包含非 null 值。请考虑声明为 可以为空值。


using System;

public partial class ILInterpreter
{
    private sealed partial class Int64Constant : NumericValue
    {
        /// <summary>
        /// Unsigned mode multiplies the bit patterns as ulong and stores the product back as long
        /// bits; with checkOverflow a product above ulong.MaxValue throws OverflowException. Signed
        /// mode does the same in long, so checked long.MaxValue * 2 throws while unchecked it wraps
        /// to -2.
        /// </summary>
        public static ConvertibleValue Multiply(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            long result;
            if (isUnsigned)
            {
                ulong x = left.AsUInt64();
                ulong y = right.AsUInt64();
                ulong product = checkOverflow ? checked(x * y) : x * y;
                result = (long)product;
            }
            else
            {
                long x = left.AsInt64();
                long y = right.AsInt64();
                result = checkOverflow ? checked(x * y) : x * y;
            }
            return new Int64Constant(result);
        }

        /// <summary>
        /// Keeps only the low 32 bits in an unchecked context, e.g. 0x1_0000_0005 becomes 5 and
        /// 0xFFFF_FFFF becomes -1.
        /// </summary>
        public override int AsInt32()
        {
            return (int)int64Value;
        }

        /// <summary>
        /// XOR gives the same bits whether operands are read as signed or unsigned, so no
        /// isUnsigned flag is needed.
        /// </summary>
        public static ConvertibleValue BitwiseXor(ConvertibleValue left, ConvertibleValue right)
        {
            long x = left.AsInt64();
            long y = right.AsInt64();
            return new Int64Constant(x ^ y);
        }

        /// <summary>
        /// A 4-byte platform keeps only the low 32 bits; otherwise the bits are reinterpreted, so
        /// -1 becomes the largest address value.
        /// </summary>
        public override nuint AsUIntPtr()
        {
            if (UIntPtr.Size == 4)
            {
                return new UIntPtr((uint)int64Value);
            }
            return new UIntPtr((ulong)int64Value);
        }

        /// <summary>
        /// The branches differ for negative bit patterns: -1 % 10 is -1 signed, but unsigned it is
        /// 18446744073709551615 % 10 = 5. A zero divisor throws DivideByZeroException in either
        /// branch.
        /// </summary>
        public static ConvertibleValue Remainder(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong x = left.AsUInt64();
                ulong y = right.AsUInt64();
                return new Int64Constant((long)(x % y));
            }
            long dividend = left.AsInt64();
            long divisor = right.AsInt64();
            return new Int64Constant(dividend % divisor);
        }

        public static ConvertibleValue ShiftLeft(ConvertibleValue left, ConvertibleValue right)
        {
            long value = left.AsInt64();
            // Masking to the low six bits keeps the count in 0..63, so 65 shifts by 1 and -1
            // shifts by 63.
            int count = right.AsInt32() & 63;
            return new Int64Constant(value << count);
        }

        /// <summary>
        /// Unsigned addition wraps or, with checkOverflow, throws past ulong.MaxValue, e.g.
        /// ulong.MaxValue + 1 gives 0 or an OverflowException. The signed branch applies the same
        /// rule at the long limits.
        /// </summary>
        public static ConvertibleValue Add(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            long result;
            if (isUnsigned)
            {
                ulong x = left.AsUInt64();
                ulong y = right.AsUInt64();
                ulong sum = checkOverflow ? checked(x + y) : x + y;
                result = (long)sum;
            }
            else
            {
                long x = left.AsInt64();
                long y = right.AsInt64();
                result = checkOverflow ? checked(x + y) : x + y;
            }
            return new Int64Constant(result);
        }

        /// <summary>
        /// Returns a new instance holding the same value rather than this one.
        /// </summary>
        public override ConvertibleValue Dereference()
        {
            return new Int64Constant(int64Value);
        }

        public override long AsInt64()
        {
            return int64Value;
        }

        /// <summary>
        /// Conversion is exact up to 2^53; larger magnitudes round to the nearest double.
        /// </summary>
        public override double AsDouble()
        {
            return int64Value;
        }

        /// <summary>
        /// Keeps the low 16 bits, so 0x1_0041 becomes 'A'.
        /// </summary>
        public override char AsChar()
        {
            return (char)int64Value;
        }

        /// <summary>
        /// Unsigned example: 1 - 2 unchecked gives ulong.MaxValue, stored as long -1; with
        /// checkOverflow it throws instead.
        /// </summary>
        public static ConvertibleValue Subtract(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            long result;
            if (isUnsigned)
            {
                ulong x = left.AsUInt64();
                ulong y = right.AsUInt64();
                ulong difference = checkOverflow ? checked(x - y) : x - y;
                result = (long)difference;
            }
            else
            {
                long x = left.AsInt64();
                long y = right.AsInt64();
                result = checkOverflow ? checked(x - y) : x - y;
            }
            return new Int64Constant(result);
        }

        /// <summary>
        /// Flipping every bit turns 0 into -1 and 5 into -6.
        /// </summary>
        public static ConvertibleValue BitwiseNot(ConvertibleValue value)
        {
            long operand = value.AsInt64();
            return new Int64Constant(~operand);
        }

        /// <summary>
        /// The address comes from the native-int view given by AsNativeInt, so its width follows
        /// that conversion.
        /// </summary>
        public override unsafe void* AsPointer()
        {
            nint address = AsNativeInt();
            return address.ToPointer();
        }

        /// <summary>
        /// Float holds integers exactly only up to 2^24, so larger values round.
        /// </summary>
        public override float AsSingle()
        {
            return int64Value;
        }

        /// <summary>
        /// The unsigned branch shifts in zeros while the signed branch copies the sign bit: -8
        /// &gt;&gt; 1 gives -4 signed but 0x7FFF_FFFF_FFFF_FFFC unsigned. Both mask the count to
        /// 0..63.
        /// </summary>
        public static ConvertibleValue ShiftRight(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong unsignedValue = left.AsUInt64();
                int unsignedCount = right.AsInt32();
                return new Int64Constant((long)(unsignedValue >> (unsignedCount & 63)));
            }
            long value = left.AsInt64();
            int count = right.AsInt32();
            return new Int64Constant(value >> (count & 63));
        }

        /// <summary>
        /// Reinterprets the bits, so -1 becomes ulong.MaxValue.
        /// </summary>
        public override ulong AsUInt64()
        {
            return (ulong)int64Value;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)int64Value;
        }

        public Int64Constant(long value)
        {
            int64Value = value;
        }
    }

    /// <summary>
    /// Float arithmetic in this class does not throw on overflow: out-of-range results become
    /// infinity and invalid ones NaN.
    /// </summary>
    private sealed class SingleConstant : NumericValue
    {
        /// <summary>
        /// Mutable store read by every conversion here and replaced by SetValue.
        /// </summary>
        private float floatValue;

        public override short AsInt16()
        {
            return (short)floatValue;
        }

        /// <summary>
        /// Convert.ToSingle accepts any IConvertible, e.g. boxed int 3 gives 3f; a null argument
        /// gives 0 and an object without a conversion throws InvalidCastException.
        /// </summary>
        public override void SetValue(object value)
        {
            floatValue = Convert.ToSingle(value);
        }

        public static ConvertibleValue Add(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            // With isUnsigned each operand is first passed through AsValue before being read as
            // float.
            float x = (isUnsigned ? left.AsValue() : left).AsSingle();
            float y = (isUnsigned ? right.AsValue() : right).AsSingle();
            return new SingleConstant(x + y);
        }

        public override byte AsByte()
        {
            return (byte)floatValue;
        }

        public override ConvertibleValue Dereference()
        {
            return new SingleConstant(floatValue);
        }

        public override double AsDouble()
        {
            return floatValue;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)floatValue;
        }

        public override ushort AsUInt16()
        {
            return (ushort)floatValue;
        }

        /// <summary>
        /// A zero divisor yields positive or negative infinity, or NaN for 0/0, rather than an
        /// exception.
        /// </summary>
        public static ConvertibleValue Divide(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            float x = (isUnsigned ? left.AsValue() : left).AsSingle();
            float y = (isUnsigned ? right.AsValue() : right).AsSingle();
            return new SingleConstant(x / y);
        }

        public override float AsSingle()
        {
            return floatValue;
        }

        /// <summary>
        /// Equal gives 16, greater gives 2, anything else 32; a NaN operand makes both == and &gt;
        /// false, so it also lands on 32.
        /// </summary>
        public static ConvertibleValue Compare(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            float x = (isUnsigned ? left.AsValue() : left).AsSingle();
            float y = (isUnsigned ? right.AsValue() : right).AsSingle();
            int flags;
            if (x == y)
            {
                flags = 16;
            }
            else if (x > y)
            {
                flags = 2;
            }
            else
            {
                flags = 32;
            }
            return new IntValue(flags);
        }

        public override uint AsUInt32()
        {
            return (uint)floatValue;
        }

        /// <summary>
        /// Reports Single so callers matching on TypeCode treat this value as float.
        /// </summary>
        public override System.TypeCode GetTypeCode()
        {
            return TypeCode.Single;
        }

        public static ConvertibleValue Subtract(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            float x = (isUnsigned ? left.AsValue() : left).AsSingle();
            float y = (isUnsigned ? right.AsValue() : right).AsSingle();
            return new SingleConstant(x - y);
        }

        public override ulong AsUInt64()
        {
            return (ulong)floatValue;
        }

        public override char AsChar()
        {
            // Going through ushort drops the fraction first, so 65.7f becomes 65 and then 'A'.
            return (char)(ushort)floatValue;
        }

        /// <summary>
        /// The platform pointer size decides whether the value passes through uint or ulong before
        /// becoming a UIntPtr.
        /// </summary>
        public override nuint AsUIntPtr()
        {
            ulong value;
            if (IntPtr.Size == 4)
            {
                value = (uint)floatValue;
            }
            else
            {
                value = (ulong)floatValue;
            }
            return new UIntPtr(value);
        }

        public override int AsInt32()
        {
            return (int)floatValue;
        }

        /// <summary>
        /// Returns the float boxed, not a copy wrapped in another constant.
        /// </summary>
        public override object GetValue()
        {
            return floatValue;
        }

        /// <summary>
        /// Convert.ToBoolean is true for any nonzero value, NaN included.
        /// </summary>
        public override bool AsBoolean()
        {
            return Convert.ToBoolean(floatValue);
        }

        public static ConvertibleValue Multiply(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            float x = (isUnsigned ? left.AsValue() : left).AsSingle();
            float y = (isUnsigned ? right.AsValue() : right).AsSingle();
            return new SingleConstant(x * y);
        }

        public override long AsInt64()
        {
            return (long)floatValue;
        }

        /// <summary>
        /// Negating 0 gives -0, which still compares equal to 0.
        /// </summary>
        public static ConvertibleValue Negate(ConvertibleValue value)
        {
            float operand = value.AsSingle();
            return new SingleConstant(-operand);
        }

        /// <summary>
        /// The fraction is truncated toward zero, so 3.9f gives 3 and -3.9f gives -3; a 4-byte
        /// platform converts through int first.
        /// </summary>
        public override nint AsNativeInt()
        {
            long value;
            if (IntPtr.Size == 4)
            {
                value = (int)floatValue;
            }
            else
            {
                value = (long)floatValue;
            }
            return new IntPtr(value);
        }

        public SingleConstant(float value)
        {
            floatValue = value;
        }
    }

    private sealed partial class DoubleConstant : NumericValue
    {
        /// <summary>
        /// Source of every conversion in this class and the value boxed by GetValue.
        /// </summary>
        private double doubleValue;

        public override long AsInt64()
        {
            return (long)doubleValue;
        }

        /// <summary>
        /// Same width choice as in SingleConstant, here starting from a double.
        /// </summary>
        public override nuint AsUIntPtr()
        {
            ulong value;
            if (IntPtr.Size == 4)
            {
                value = (uint)doubleValue;
            }
            else
            {
                value = (ulong)doubleValue;
            }
            return new UIntPtr(value);
        }

        /// <summary>
        /// The double operators mirror SingleConstant's at 64-bit precision, reading operands
        /// through AsValue when isUnsigned is set.
        /// </summary>
        public static ConvertibleValue Multiply(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            double x = (isUnsigned ? left.AsValue() : left).AsDouble();
            double y = (isUnsigned ? right.AsValue() : right).AsDouble();
            return new DoubleConstant(x * y);
        }

        public override short AsInt16()
        {
            return (short)doubleValue;
        }

        public override object GetValue()
        {
            return doubleValue;
        }

        public static ConvertibleValue Subtract(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            double x = (isUnsigned ? left.AsValue() : left).AsDouble();
            double y = (isUnsigned ? right.AsValue() : right).AsDouble();
            return new DoubleConstant(x - y);
        }

        public override byte AsByte()
        {
            return (byte)doubleValue;
        }

        public override bool AsBoolean()
        {
            // True for any nonzero value, NaN included.
            return Convert.ToBoolean(doubleValue);
        }

        public static ConvertibleValue Negate(ConvertibleValue value)
        {
            double operand = value.AsDouble();
            return new DoubleConstant(-operand);
        }

        /// <summary>
        /// Returns a new instance holding the same value rather than this one.
        /// </summary>
        public override ConvertibleValue Dereference()
        {
            return new DoubleConstant(doubleValue);
        }

        public override ushort AsUInt16()
        {
            return (ushort)doubleValue;
        }

        /// <summary>
        /// Narrowing rounds to the nearest float, and magnitudes past float range become infinity.
        /// </summary>
        public override float AsSingle()
        {
            return (float)doubleValue;
        }

        /// <summary>
        /// A zero divisor gives infinity or NaN rather than throwing.
        /// </summary>
        public static ConvertibleValue Divide(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            double x = (isUnsigned ? left.AsValue() : left).AsDouble();
            double y = (isUnsigned ? right.AsValue() : right).AsDouble();
            return new DoubleConstant(x / y);
        }

        public override uint AsUInt32()
        {
            return (uint)doubleValue;
        }

        public static ConvertibleValue Add(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            double x = (isUnsigned ? left.AsValue() : left).AsDouble();
            double y = (isUnsigned ? right.AsValue() : right).AsDouble();
            return new DoubleConstant(x + y);
        }

        public override sbyte AsSByte()
        {
            return (sbyte)doubleValue;
        }

        public override char AsChar()
        {
            // The cast through ushort drops the fraction before the char conversion.
            return (char)(ushort)doubleValue;
        }

        public override double AsDouble()
        {
            return doubleValue;
        }

        public override System.TypeCode GetTypeCode()
        {
            return TypeCode.Double;
        }
    }
}
