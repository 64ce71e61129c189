public partial class NumericValues
{
    private abstract partial class StackValue
    {
        /// <summary>
        /// Formats whatever GetValue returns with System.Convert.ToString, so a boxed int or long
        /// is formatted with the current culture's rules.
        /// </summary>
        public override string ToString()
        {
            var that = this;
            var value = that.GetValue();
            // A null from GetValue gives null rather than an empty string.
            if (value == null)
            {
                return null;
            }
            return System.Convert.ToString(value);
        }
        /// <summary>
        /// The base version throws InvalidOperationException. AccessorBase overrides it to return
        /// itself, so the call succeeds only for AccessorBase-derived values.
        /// </summary>
        public virtual NumericValues.AccessorBase AsTyped()
            => throw new System.InvalidOperationException();
        /// <summary>
        /// The base numeric readers go through System.Convert on the boxed value, which throws
        /// OverflowException when the value is out of range. The Int32Value and Int64Value
        /// overrides truncate instead.
        /// </summary>
        public virtual float AsSingle()
            => System.Convert.ToSingle(GetValue());
        public virtual object ConvertTo(System.Type type, bool isUnsigned)
            => throw new System.InvalidOperationException();
        public virtual System.Type GetValueType()
            => throw new System.InvalidOperationException();
        /// <summary>
        /// Int32Value overrides this to widen its field directly, without boxing.
        /// </summary>
        public virtual long ToInt64()
        {
            var that = this;
            return System.Convert.ToInt64(that.GetValue());
        }
        protected StackValue() { }
        public virtual char AsChar()
        {
            var that = this;
            return System.Convert.ToChar(that.GetValue());
        }
        public virtual short AsInt16()
        {
            var that = this;
            return System.Convert.ToInt16(that.GetValue());
        }
    }
    private abstract class AccessorBase : NumericValues.StackValue
    {
        /// <summary>
        /// Reports Empty unless a subclass overrides it; Int32Value does, returning Int32.
        /// </summary>
        public override System.TypeCode GetTypeCode()
            => System.TypeCode.Empty;
        public override NumericValues.AccessorBase AsTyped()
            => this;
    }
    /// <summary>
    /// Wraps one int field. Its static operators read their operands through AsInt32 or AsUInt32,
    /// so they accept any StackValue that implements those readers, and every result is a new
    /// Int32Value.
    /// </summary>
    private sealed class Int32Value : NumericValues.AccessorBase
    {
        private int intValue;
        public override System.TypeCode GetTypeCode()
            => System.TypeCode.Int32;
        public static NumericValues.StackValue BitwiseAnd(NumericValues.StackValue left, NumericValues.StackValue right)
            => new NumericValues.Int32Value(left.AsInt32() & right.AsInt32());
        /// <summary>
        /// On a 64-bit process the IntPtr constructor sign-extends, so -1 becomes all-ones rather
        /// than 0xFFFFFFFF.
        /// </summary>
        public override nint ToNativeInt()
        {
            var that = this;
            return new System.IntPtr(that.intValue);
        }
        /// <summary>
        /// Returns a separate object holding the same number, so a later SetValue on either copy
        /// does not change the other.
        /// </summary>
        public override NumericValues.StackValue Dereference()
            => new NumericValues.Int32Value(intValue);
        /// <summary>
        /// True for any nonzero value, negative ones included, because the cast to uint only tests
        /// the bits.
        /// </summary>
        public override bool AsBoolean()
        {
            var that = this;
            return unchecked((uint)that.intValue) > 0;
        }
        /// <summary>
        /// Convert.ToInt32 gives 0 for null, rounds doubles to the nearest even integer (2.5
        /// becomes 2), and throws OverflowException when the value is out of int range.
        /// </summary>
        public override void SetValue(object newValue)
        {
            var that = this;
            that.intValue = System.Convert.ToInt32(newValue);
        }
        /// <summary>
        /// Keeps only the low 8 bits, so 200 becomes -56. AsByte below maps 300 to 44 the same way.
        /// </summary>
        public override sbyte AsSByte()
        {
            var that = this;
            return unchecked((sbyte)that.intValue);
        }
        public static NumericValues.StackValue BitwiseNot(NumericValues.StackValue value)
            => new NumericValues.Int32Value(~value.AsInt32());
        public static NumericValues.StackValue Multiply(NumericValues.StackValue left, NumericValues.StackValue right, bool isChecked, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                var v1 = left.AsUInt32();
                var v2 = right.AsUInt32();
                // With isChecked set, an unsigned product over uint.MaxValue throws
                // OverflowException. Otherwise the product wraps modulo 2^32.
                var tmp = isChecked ? checked(v1 * v2) : unchecked(v1 * v2);
                // The unsigned result is stored by its bits, so 0xFFFFFFFF is kept as -1 and reads
                // back as 4294967295 through AsUInt32.
                result = unchecked((int)tmp);
            }
            else
            {
                var v1 = left.AsInt32();
                var v2 = right.AsInt32();
                result = isChecked ? checked(v1 * v2) : unchecked(v1 * v2);
            }
            return new NumericValues.Int32Value(result);
        }
        public static NumericValues.StackValue BitwiseXor(NumericValues.StackValue left, NumericValues.StackValue right)
            => new NumericValues.Int32Value(left.AsInt32() ^ right.AsInt32());
        /// <summary>
        /// A zero divisor throws DivideByZeroException on both paths. Unsigned division treats -2 /
        /// 2 as 4294967294 / 2 = 2147483647.
        /// </summary>
        public static NumericValues.StackValue Divide(NumericValues.StackValue left, NumericValues.StackValue right, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                var v1 = left.AsUInt32();
                var v2 = right.AsUInt32();
                var tmp = v1 / v2;
                result = unchecked((int)tmp);
            }
            else
            {
                var v1 = left.AsInt32();
                var v2 = right.AsInt32();
                // int.MinValue / -1 throws OverflowException in .NET even though no checked
                // context is used.
                result = v1 / v2;
            }
            return new NumericValues.Int32Value(result);
        }
        public static NumericValues.StackValue BitwiseOr(NumericValues.StackValue left, NumericValues.StackValue right)
            => new NumericValues.Int32Value(left.AsInt32() | right.AsInt32());
        public override byte AsByte()
        {
            var that = this;
            return unchecked((byte)that.intValue);
        }
        /// <summary>
        /// The shift count is masked to its low five bits, so shifting by 33 shifts by 1.
        /// </summary>
        public static NumericValues.StackValue ShiftLeft(NumericValues.StackValue left, NumericValues.StackValue right)
            => new NumericValues.Int32Value(left.AsInt32() << (right.AsInt32() & 31));
        public static NumericValues.StackValue Add(NumericValues.StackValue left, NumericValues.StackValue right, bool isChecked, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                var v1 = left.AsUInt32();
                var v2 = right.AsUInt32();
                var tmp = isChecked ? checked(v1 + v2) : unchecked(v1 + v2);
                result = unchecked((int)tmp);
            }
            else
            {
                var v1 = left.AsInt32();
                var v2 = right.AsInt32();
                result = isChecked ? checked(v1 + v2) : unchecked(v1 + v2);
            }
            return new NumericValues.Int32Value(result);
        }
        public override object GetValue()
        {
            var that = this;
            return that.intValue;
        }
        public override long ToInt64()
        {
            var that = this;
            return that.intValue;
        }
        /// <summary>
        /// The result is not a sign: equal gives 16, left greater gives 8, left smaller gives 1.
        /// Signed and unsigned can disagree; -1 against 1 gives 1 signed but 8 unsigned, since -1
        /// reads as 4294967295.
        /// </summary>
        public static NumericValues.StackValue Compare(NumericValues.StackValue left, NumericValues.StackValue right, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                var v1 = left.AsUInt32();
                var v2 = right.AsUInt32();
                result = v1 == v2 ? 16 : v1 > v2 ? 8 : 1;
            }
            else
            {
                var v1 = left.AsInt32();
                var v2 = right.AsInt32();
                result = v1 == v2 ? 16 : v1 > v2 ? 8 : 1;
            }
            return new NumericValues.Int32Value(result);
        }
        public override ushort AsUInt16()
        {
            var that = this;
            return unchecked((ushort)that.intValue);
        }
        /// <summary>
        /// Unchecked, so negating int.MinValue returns int.MinValue again instead of throwing.
        /// </summary>
        public static NumericValues.StackValue Negate(NumericValues.StackValue value)
        {
            var arg = value.AsInt32();
            return new NumericValues.Int32Value(unchecked(-arg));
        }
        public override uint AsUInt32()
        {
            var that = this;
            return unchecked((uint)that.intValue);
        }
        public static NumericValues.StackValue Subtract(NumericValues.StackValue left, NumericValues.StackValue right, bool isChecked, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                var v1 = left.AsUInt32();
                var v2 = right.AsUInt32();
                var tmp = isChecked ? checked(v1 - v2) : unchecked(v1 - v2);
                result = unchecked((int)tmp);
            }
            else
            {
                var v1 = left.AsInt32();
                var v2 = right.AsInt32();
                result = isChecked ? checked(v1 - v2) : unchecked(v1 - v2);
            }
            return new NumericValues.Int32Value(result);
        }
        /// <summary>
        /// The signed result takes the sign of the dividend (-7 % 3 is -1), whereas unsigned -7 % 3
        /// works on 4294967289 and gives 1. A zero divisor throws DivideByZeroException.
        /// </summary>
        public static NumericValues.StackValue Remainder(NumericValues.StackValue left, NumericValues.StackValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                var v1 = left.AsUInt32();
                var v2 = right.AsUInt32();
                var result = v1 % v2;
                return new NumericValues.Int32Value(unchecked((int)result));
            }
            else
            {
                var v1 = left.AsInt32();
                var v2 = right.AsInt32();
                var result = v1 % v2;
                return new NumericValues.Int32Value(result);
            }
        }
        public override double AsDouble()
        {
            var that = this;
            return (double)that.intValue;
        }
        public override int AsInt32()
        {
            var that = this;
            return that.intValue;
        }
        public override char AsChar()
        {
            var that = this;
            return unchecked((char)that.intValue);
        }
        public override short AsInt16()
        {
            var that = this;
            return unchecked((short)that.intValue);
        }
        public override nuint AsUIntPtr()
        {
            var that = this;
            return new System.UIntPtr(unchecked((uint)that.intValue));
        }
        public override float AsSingle()
        {
            var that = this;
            return (float)that.intValue;
        }
        /// <summary>
        /// Unsigned shifts fill with zeros and signed shifts copy the sign bit. For -8 &gt;&gt; 1
        /// the unsigned path gives 2147483644 and the signed path gives -4.
        /// </summary>
        public static NumericValues.StackValue ShiftRight(NumericValues.StackValue left, NumericValues.StackValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                var v1 = left.AsUInt32();
                var shiftBy = right.AsInt32();
                var result = v1 >> (shiftBy & 31);
                return new NumericValues.Int32Value(unchecked((int)result));
            }
            else
            {
                var v1 = left.AsInt32();
                var shiftBy = right.AsInt32();
                var result = v1 >> (shiftBy & 31);
                return new NumericValues.Int32Value(result);
            }
        }
        /// <summary>
        /// Reinterprets the bits as a UInt32Value, so -1 becomes 4294967295.
        /// </summary>
        public override NumericValues.StackValue Resolve()
            => new NumericValues.UInt32Value(unchecked((uint)intValue));
        /// <summary>
        /// Goes through uint, so negative values are zero-extended: -1 gives 4294967295, not
        /// ulong.MaxValue. ToInt64 above sign-extends instead.
        /// </summary>
        public override ulong AsUInt64()
        {
            var that = this;
            return unchecked((uint)that.intValue);
        }
        public Int32Value(int newValue)
        {
            intValue = newValue;
        }
    }
    private sealed partial class Int64Value : NumericValues.AccessorBase
    {
        /// <summary>
        /// Holds the 64-bit value. Its static operators read operands through ToInt64 or AsUInt64,
        /// so an Int32Value operand is sign-extended on signed paths and zero-extended on unsigned
        /// ones.
        /// </summary>
        private long longValue;
        public override ushort AsUInt16()
            => unchecked((ushort)longValue);
        /// <summary>
        /// For example, an Int32Value of -1 ORed here widens to all 64 bits set, giving -1L.
        /// </summary>
        public static NumericValues.StackValue OrLong(NumericValues.StackValue left, NumericValues.StackValue right)
            => new NumericValues.Int64Value(left.ToInt64() | right.ToInt64());
        public static NumericValues.StackValue AndLong(NumericValues.StackValue left, NumericValues.StackValue right)
            => new NumericValues.Int64Value(left.ToInt64() & right.ToInt64());
        /// <summary>
        /// On a 32-bit process only the low 32 bits survive. On a 64-bit process all 64 bits are
        /// kept, reinterpreted as unsigned.
        /// </summary>
        public override nuint AsUIntPtr()
            => new System.UIntPtr(System.UIntPtr.Size != 4 ? unchecked((ulong)longValue) : unchecked((uint)longValue));
        /// <summary>
        /// isUnsigned first reads the long as a ulong, and every narrowing is checked, so -1
        /// converts to Int32 as -1 when signed but throws OverflowException when unsigned, because
        /// it is read as ulong.MaxValue.
        /// </summary>
        public override object ConvertTo(System.Type type, bool isUnsigned)
        {
            if (type == typeof(nint))
            {
                // The unsigned path throws for any value with the top bit set. The signed path
                // passes the long through unchanged.
                var result = isUnsigned ? checked((long)(ulong)longValue) : longValue;
                return new System.IntPtr(result);
            }
            if (type == typeof(nuint))
            {
                // Here the rule flips: unsigned reinterprets freely, while a negative signed value
                // throws OverflowException.
                var result = isUnsigned ? unchecked((ulong)longValue) : checked((ulong)longValue);
                return new System.UIntPtr(result);
            }
            var typeCode = System.Type.GetTypeCode(type);
            switch (typeCode)
            {
                case System.TypeCode.SByte:
                    return isUnsigned ? checked((sbyte)(ulong)longValue) : checked((sbyte)longValue);
                case System.TypeCode.Byte:
                    return isUnsigned ? checked((byte)(ulong)longValue) : checked((byte)longValue);
                case System.TypeCode.Int16:
                    return isUnsigned ? checked((short)(ulong)longValue) : checked((short)longValue);
                case System.TypeCode.UInt16:
                    return isUnsigned ? checked((ushort)(ulong)longValue) : checked((ushort)longValue);
                case System.TypeCode.Int32:
                    return isUnsigned ? checked((int)(ulong)longValue) : checked((int)longValue);
                case System.TypeCode.UInt32:
                    return isUnsigned ? checked((uint)(ulong)longValue) : checked((uint)longValue);
                case System.TypeCode.Int64:
                    return isUnsigned ? checked((long)(ulong)longValue) : longValue;
                case System.TypeCode.UInt64:
                    return isUnsigned ? unchecked((ulong)longValue) : checked((ulong)longValue);
                case System.TypeCode.Double:
                    // Unsigned conversion of -1 yields about 1.8446744073709552E19 rather than
                    // -1.0.
                    return isUnsigned ? (double)unchecked((ulong)longValue) : (double)longValue;
                // Any other target, such as Single, Decimal or Boolean, throws ArgumentException.
                default:
                    throw new System.ArgumentException();
            }
        }
        public override char AsChar()
        {
            var that = this;
            return unchecked((char)that.longValue);
        }
        /// <summary>
        /// Unsigned operands come from AsUInt64, so with isChecked set, 3 - 5 throws
        /// OverflowException. Unchecked, it wraps to 2^64 - 2, which is stored as -2.
        /// </summary>
        public static NumericValues.StackValue SubtractLong(NumericValues.StackValue left, NumericValues.StackValue right, bool isChecked, bool isUnsigned)
        {
            long result;
            if (isUnsigned)
            {
                var v1 = left.AsUInt64();
                var v2 = right.AsUInt64();
                var tmp = isChecked ? checked(v1 - v2) : unchecked(v1 - v2);
                result = unchecked((long)tmp);
            }
            else
            {
                var v1 = left.ToInt64();
                var v2 = right.ToInt64();
                result = isChecked ? checked(v1 - v2) : unchecked(v1 - v2);
            }
            return new NumericValues.Int64Value(result);
        }
        /// <summary>
        /// Truncates to the low 8 bits with no range check. AsInt16 below keeps the low 16 bits the
        /// same way.
        /// </summary>
        public override sbyte AsSByte()
        {
            var that = this;
            return unchecked((sbyte)that.longValue);
        }
        public override short AsInt16()
        {
            var that = this;
            return unchecked((short)that.longValue);
        }
    }
}
