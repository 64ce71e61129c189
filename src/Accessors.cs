/*
 * Wraps 32-bit integer, 64-bit integer and single-precision values behind the AccessorBase
 * conversion members, so callers can read any wrapper as any primitive type. The static operator
 * helpers do not read their own fields: they convert both ValueBase operands with ToInt32,
 * ToInt64, ToUInt64 or ToSingle and return a new wrapper that holds the result. The isUnsigned
 * flag makes the integer helpers reinterpret operands as unsigned, and the float helpers Deref
 * operands first; isChecked turns on overflow checks in the Int64Value add, subtract and multiply
 * helpers. Comparisons return an Int32Value flag code: 1 for equal, 4 for less and 32 for greater.
 */
using System;

public partial class Accessors {
    private sealed partial class Int32Value : AccessorBase {
        /// <summary>
        /// Both operands pass through ToInt32, so a wider operand is cut to 32 bits before the AND.
        /// </summary>
        public static ValueBase BitwiseAnd(ValueBase left, ValueBase right) {
            int a = left.ToInt32();
            int b = right.ToInt32();
            return new Int32Value(a & b);
        }
        public override double ToDouble() {
            return intValue;
        }
        /// <summary>
        /// Flips every bit, so 5 becomes -6 in two's complement.
        /// </summary>
        public static ValueBase OnesComplement(ValueBase o) {
            return new Int32Value(~o.ToInt32());
        }
        public static ValueBase ShiftLeft(ValueBase left, ValueBase right) {
            int a = left.ToInt32();
            int b = right.ToInt32();
            // The mask keeps only the low five bits of the count, so 1 shifted by 33 gives 2, the
            // same as a shift by 1.
            int c = a << (b & 31);
            return new Int32Value(c);
        }
        public override IntPtr ToIntPtr() {
            return new IntPtr(intValue);
        }
        /// <summary>
        /// Returns a separate instance with the same value rather than this one.
        /// </summary>
        public override ValueBase Resolve() {
            return new Int32Value(intValue);
        }
        public static ValueBase Xor(ValueBase left, ValueBase right) {
            int a = left.ToInt32();
            int b = right.ToInt32();
            return new Int32Value(a ^ b);
        }
        /// <summary>
        /// Any nonzero value, negative ones too, reads as true.
        /// </summary>
        public override bool ToBoolean() {
            return intValue != 0;
        }
        public Int32Value(int value) {
            intValue = value;
        }
    }
    private sealed class Int64Value : AccessorBase {
        /// <summary>
        /// This is the only state; the constructor sets it and SetValue can replace it later.
        /// </summary>
        private long longValue;

        public override ValueBase Resolve() {
            return new Int64Value(longValue);
        }
        /// <summary>
        /// Goes through ToIntPtr, so in a 4-byte-pointer process only the low 32 bits become the
        /// address.
        /// </summary>
        public override unsafe void* GetPointer() {
            IntPtr p = ToIntPtr();
            return p.ToPointer();
        }
        /// <summary>
        /// In unsigned mode the sum is computed as ulong and its bit pattern is stored back in the
        /// long. For 0xFFFFFFFFFFFFFFFF plus 1, the unchecked sum wraps to 0, while isChecked makes
        /// the checked context throw OverflowException; the signed path behaves the same way.
        /// </summary>
        public static ValueBase Add(ValueBase left, ValueBase right, bool isChecked, bool isUnsigned) {
            long result;
            if (isUnsigned) {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                ulong sum = isChecked ? checked(a + b) : a + b;
                result = (long)sum;
            } else {
                long a = left.ToInt64();
                long b = right.ToInt64();
                result = isChecked ? checked(a + b) : a + b;
            }
            return new Int64Value(result);
        }
        public override uint ToUInt32() {
            return (uint)longValue;
        }
        public override Type GetRuntimeType() {
            return typeof(long);
        }
        /// <summary>
        /// An unsigned shift fills with zeros and a signed shift copies the sign bit: -8 shifted by
        /// 1 gives -4 signed but 0x7FFFFFFFFFFFFFFC unsigned. The count keeps only its low six
        /// bits.
        /// </summary>
        public static ValueBase ShiftRight(ValueBase left, ValueBase right, bool isUnsigned) {
            if (isUnsigned) {
                ulong a = left.ToUInt64();
                int b = right.ToInt32();
                return new Int64Value((long)(a >> (b & 63)));
            }
            long value = left.ToInt64();
            int count = right.ToInt32();
            return new Int64Value(value >> (count & 63));
        }
        /// <summary>
        /// A zero divisor throws DivideByZeroException. The sign of the result follows the
        /// dividend, so signed -7 % 2 is -1, while unsigned mode reads -7 as a huge positive number
        /// first.
        /// </summary>
        public static ValueBase Remainder(ValueBase left, ValueBase right, bool isUnsigned) {
            if (isUnsigned) {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                return new Int64Value((long)(a % b));
            }
            long c = left.ToInt64();
            long d = right.ToInt64();
            return new Int64Value(c % d);
        }
        public static ValueBase BitwiseOr(ValueBase left, ValueBase right) {
            long a = left.ToInt64();
            long b = right.ToInt64();
            return new Int64Value(a | b);
        }
        /// <summary>
        /// With 4-byte pointers only the low 32 bits are kept, because the UIntPtr constructor
        /// throws OverflowException there for values that do not fit.
        /// </summary>
        public override UIntPtr ToUIntPtr() {
            ulong value;
            if (UIntPtr.Size != 4) {
                value = (ulong)longValue;
            } else {
                value = (uint)longValue;
            }
            return new UIntPtr(value);
        }
        public override float ToSingle() {
            return longValue;
        }
        public static ValueBase OnesComplement(ValueBase o) {
            return new Int64Value(~o.ToInt64());
        }
        public override long ToInt64() {
            return longValue;
        }
        public override int ToInt32() {
            return (int)longValue;
        }
        /// <summary>
        /// The cast keeps the low 16 bits, so 65601 becomes the char with code 65.
        /// </summary>
        public override char ToChar() {
            return (char)longValue;
        }
        /// <summary>
        /// Hands back the same 64 bits read as unsigned, so -1 becomes 18446744073709551615.
        /// </summary>
        public override ValueBase Deref() {
            return new UInt64Operand((ulong)longValue);
        }
        /// <summary>
        /// Integer division truncates toward zero (-7 / 2 gives -3), and a zero divisor throws
        /// DivideByZeroException.
        /// </summary>
        public static ValueBase Divide(ValueBase left, ValueBase right, bool isUnsigned) {
            if (isUnsigned) {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                return new Int64Value((long)(a / b));
            }
            long c = left.ToInt64();
            long d = right.ToInt64();
            return new Int64Value(c / d);
        }
        public override bool ToBoolean() {
            return longValue != 0;
        }
        public static ValueBase Xor(ValueBase left, ValueBase right) {
            long a = left.ToInt64();
            long b = right.ToInt64();
            return new Int64Value(a ^ b);
        }
        public override ushort ToUInt16() {
            return (ushort)longValue;
        }
        public override IntPtr ToIntPtr() {
            // Truncating to int first avoids the OverflowException that the long overload throws
            // for out-of-range values on 32-bit pointers.
            if (IntPtr.Size == 4) {
                return new IntPtr((int)longValue);
            }
            return new IntPtr(longValue);
        }
        public override byte ToByte() {
            return (byte)longValue;
        }
        public static ValueBase BitwiseAnd(ValueBase left, ValueBase right) {
            long a = left.ToInt64();
            long b = right.ToInt64();
            return new Int64Value(a & b);
        }
        /// <summary>
        /// Signedness decides the order: -1 against 1 gives 4 (less) when signed, but 32 (greater)
        /// when unsigned, because -1 is read as the largest ulong.
        /// </summary>
        public static ValueBase CompareTo(ValueBase left, ValueBase right, bool isUnsigned) {
            int result;
            if (isUnsigned) {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                if (a == b) {
                    result = 1;
                } else if (a < b) {
                    result = 4;
                } else {
                    result = 32;
                }
            } else {
                long a = left.ToInt64();
                long b = right.ToInt64();
                if (a == b) {
                    result = 1;
                } else if (a < b) {
                    result = 4;
                } else {
                    result = 32;
                }
            }
            return new Int32Value(result);
        }
        public static ValueBase Negate(ValueBase o) {
            return new Int64Value(-o.ToInt64());
        }
        /// <summary>
        /// Follows the same pattern as Add: an unsigned product is wrapped or checked as ulong and
        /// then stored as the raw long bit pattern.
        /// </summary>
        public static ValueBase Multiply(ValueBase left, ValueBase right, bool isChecked, bool isUnsigned) {
            long result;
            if (isUnsigned) {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                ulong product = isChecked ? checked(a * b) : a * b;
                result = (long)product;
            } else {
                long a = left.ToInt64();
                long b = right.ToInt64();
                result = isChecked ? checked(a * b) : a * b;
            }
            return new Int64Value(result);
        }
        public static ValueBase ShiftLeft(ValueBase left, ValueBase right) {
            long a = left.ToInt64();
            int b = right.ToInt32();
            return new Int64Value(a << (b & 63));
        }
        public override object ToObject() {
            return longValue;
        }
        public override ulong ToUInt64() {
            return (ulong)longValue;
        }
        public override TypeCode GetTypeCode() {
            return TypeCode.Int64;
        }
        public override short ToInt16() {
            return (short)longValue;
        }
        /// <summary>
        /// Convert.ToInt64 rounds fractional input to the nearest even integer, so 2.5 becomes 2.
        /// It throws when the value is out of range or cannot be converted.
        /// </summary>
        public override void SetValue(object val) {
            longValue = Convert.ToInt64(val);
        }
        public override double ToDouble() {
            return longValue;
        }
        public override sbyte ToSByte() {
            return (sbyte)longValue;
        }
        /// <summary>
        /// Unsigned 0 minus 1 throws when checked, and otherwise wraps to 0xFFFFFFFFFFFFFFFF, which
        /// is stored as -1.
        /// </summary>
        public static ValueBase Subtract(ValueBase left, ValueBase right, bool isChecked, bool isUnsigned) {
            long result;
            if (isUnsigned) {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                ulong difference = isChecked ? checked(a - b) : a - b;
                result = (long)difference;
            } else {
                long a = left.ToInt64();
                long b = right.ToInt64();
                result = isChecked ? checked(a - b) : a - b;
            }
            return new Int64Value(result);
        }
        public Int64Value(long value) {
            longValue = value;
        }
    }

    private sealed partial class SingleValue : AccessorBase {
        /// <summary>
        /// The only state; the conversion members all read from it.
        /// </summary>
        private float floatValue;
        /// <summary>
        /// Going through ushort keeps the char conversion within the 16-bit range for in-range
        /// values.
        /// </summary>
        public override char ToChar() {
            return (char)(ushort)floatValue;
        }
        public static ValueBase Negate(ValueBase o) {
            float a = o.ToSingle();
            return new SingleValue(-a);
        }
        /// <summary>
        /// Convert.ToBoolean treats any value other than zero as true, NaN included.
        /// </summary>
        public override bool ToBoolean() {
            return Convert.ToBoolean(floatValue);
        }
        /// <summary>
        /// The branch depends on the process pointer size. A 32-bit target narrows through uint so
        /// the UIntPtr constructor receives a value that fits.
        /// </summary>
        public override UIntPtr ToUIntPtr() {
            ulong value;
            if (IntPtr.Size == 4) {
                value = (uint)floatValue;
            } else {
                value = (ulong)floatValue;
            }
            return new UIntPtr(value);
        }
        public override TypeCode GetTypeCode() {
            return TypeCode.Single;
        }
        public override object ToObject() {
            return floatValue;
        }
        public override ValueBase Resolve() {
            return new SingleValue(floatValue);
        }
        /// <summary>
        /// Unsigned mode Derefs each operand before reading it as float. NaN fails both the
        /// equality test and the greater-than test, so any comparison with NaN reports 4, the same
        /// code as less.
        /// </summary>
        public static ValueBase CompareTo(ValueBase left, ValueBase right, bool isUnsigned) {
            ValueBase x = isUnsigned ? left.Deref() : left;
            float a = x.ToSingle();
            ValueBase y = isUnsigned ? right.Deref() : right;
            float b = y.ToSingle();
            int result;
            if (a == b) {
                result = 1;
            } else if (a > b) {
                result = 32;
            } else {
                result = 4;
            }
            return new Int32Value(result);
        }
        public override short ToInt16() {
            return (short)floatValue;
        }
        /// <summary>
        /// Float multiplication does not throw; an overflowing product becomes positive or negative
        /// infinity.
        /// </summary>
        public static ValueBase Multiply(ValueBase left, ValueBase right, bool isChecked, bool isUnsigned) {
            ValueBase x = isUnsigned ? left.Deref() : left;
            float a = x.ToSingle();
            ValueBase y = isUnsigned ? right.Deref() : right;
            float b = y.ToSingle();
            return new SingleValue(a * b);
        }
        public override byte ToByte() {
            return (byte)floatValue;
        }
        /// <summary>
        /// The cast truncates toward zero, so 3.9 becomes 3 and -3.9 becomes -3.
        /// </summary>
        public override IntPtr ToIntPtr() {
            long value;
            if (IntPtr.Size != 4) {
                value = (long)floatValue;
            } else {
                value = (int)floatValue;
            }
            return new IntPtr(value);
        }
        public static ValueBase Subtract(ValueBase left, ValueBase right, bool isChecked, bool isUnsigned) {
            ValueBase x = isUnsigned ? left.Deref() : left;
            float a = x.ToSingle();
            ValueBase y = isUnsigned ? right.Deref() : right;
            float b = y.ToSingle();
            return new SingleValue(a - b);
        }
        public override int ToInt32() {
            return (int)floatValue;
        }
        public override uint ToUInt32() {
            return (uint)floatValue;
        }
        public override ulong ToUInt64() {
            return (ulong)floatValue;
        }
        /// <summary>
        /// Convert.ToSingle accepts any IConvertible value and rounds wider numbers to the nearest
        /// float.
        /// </summary>
        public override void SetValue(object val) {
            floatValue = Convert.ToSingle(val);
        }
        public override Type GetRuntimeType() {
            return typeof(float);
        }
        /// <summary>
        /// Dividing by zero gives no exception: 1 / 0 gives positive infinity and 0 / 0 gives NaN.
        /// </summary>
        public static ValueBase Divide(ValueBase left, ValueBase right, bool isUnsigned) {
            ValueBase x = isUnsigned ? left.Deref() : left;
            float a = x.ToSingle();
            ValueBase y = isUnsigned ? right.Deref() : right;
            float b = y.ToSingle();
            return new SingleValue(a / b);
        }
        public override double ToDouble() {
            return floatValue;
        }
        public override long ToInt64() {
            return (long)floatValue;
        }
    }
}
