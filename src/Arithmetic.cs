/*
 * Wraps strings, small integers, characters, booleans, object references and pointers in
 * interchangeable stack values, each of which stores one raw field and answers the As* conversion
 * calls by casting that field. Most holders widen to an Int32Value through AsEmpty, while the
 * unsigned 64-bit holder widens to an Int64Value. Clone builds a fresh holder around the same
 * stored value, so a clone holding a reference shares that reference. The pointer holder keeps a
 * boxed pointer alongside a separate inner value that answers its numeric conversions, and its
 * static PointerDifference subtracts two operands and re-boxes the result with the pointer's own
 * type.
 */
using System;
using System.Reflection;

public partial class Arithmetic
{
    /// <summary>
    /// 字符串
    /// </summary>
    private sealed partial class StringHolder : NumberBase
    {
        /// <summary>
        /// Truth is tested by reference only, so an empty string still counts as true and only a
        /// null Label counts as false.
        /// </summary>
        public override bool AsBoolean()
            => this.Label != null;
        public override object GetValue()
            => this.Label;
        public override string ToString()
            => this.Label;
        /// <summary>
        /// Null is kept as null rather than converted, so a later AsBoolean stays false; any other
        /// value is stored as its Convert.ToString text.
        /// </summary>
        public override void SetValue(object value)
            => this.Label = value == null ? null : Convert.ToString(value);
        public override Type GetValueType()
            => typeof(string);
        public override StackValue Clone()
            => new StringHolder(this.Label);
        /// <summary>
        /// Reports TypeCode.Object rather than TypeCode.String, so callers that switch on the type
        /// code treat a string like any other reference.
        /// </summary>
        public override TypeCode GetTypeCode()
            => TypeCode.Object;
    }

    /// <summary>
    /// 16位有符号整型
    /// </summary>
    private sealed class Int16Holder : StackValue
    {
        private short Value;
        public Int16Holder(short value)
            => this.Value = value;
        public override object GetValue()
            => this.Value;
        public override void SetValue(object value)
            => this.Value = Convert.ToInt16(value);
        public override Type GetValueType()
            => typeof(short);
        public override StackValue Clone()
            => new Int16Holder(this.Value);
        /// <summary>
        /// The narrowing casts here and below run in C#'s default unchecked context and keep only
        /// the low bits: a stored -1 gives 255 from AsByte and 65535 from AsUInt16.
        /// </summary>
        public override sbyte AsSByte()
            => (sbyte)this.Value;

        public override byte AsByte()
            => (byte)this.Value;

        public override int AsInt32()
            => this.Value;

        public override short AsInt16()
            => this.Value;

        public override ushort AsUInt16()
            => (ushort)this.Value;

        /// <summary>
        /// The short is sign-extended before the reinterpretation, so -1 becomes 4294967295 rather
        /// than 65535.
        /// </summary>
        public override uint AsUInt32()
            => (uint)this.Value;
        /// <summary>
        /// Widens through AsInt32, so the sign is kept: a stored -2 becomes an Int32Value of -2.
        /// </summary>
        public override NumberBase AsEmpty()
            => new Int32Value(this.AsInt32());
    }

    /// <summary>
    /// 16位无符号整数
    /// </summary>
    private sealed class UInt16Holder : StackValue
    {
        private ushort Value;
        public UInt16Holder(ushort value)
            => this.Value = value;
        public override object GetValue()
            => this.Value;
        public override void SetValue(object value)
            => this.Value = Convert.ToUInt16(value);
        public override Type GetValueType()
            => typeof(ushort);
        public override StackValue Clone()
            => new UInt16Holder(this.Value);
        /// <summary>
        /// Values above 127 wrap when narrowed, for example 200 gives -56, while AsInt32 and
        /// AsUInt32 zero-extend and keep 200.
        /// </summary>
        public override sbyte AsSByte()
            => (sbyte)this.Value;

        public override byte AsByte()
            => (byte)this.Value;

        public override int AsInt32()
            => this.Value;

        /// <summary>
        /// Values above 32767 reinterpret as negative: 65535 gives -1.
        /// </summary>
        public override short AsInt16()
            => (short)this.Value;

        public override ushort AsUInt16()
            => this.Value;
        public override uint AsUInt32()
            => this.Value;
        public override NumberBase AsEmpty()
            => new Int32Value(this.AsInt32());
    }

    /// <summary>
    /// 布尔值
    /// </summary>
    private sealed partial class BooleanHolder : StackValue
    {
        private bool Value;
        public override object GetValue()
            => this.Value;
        public override void SetValue(object value)
            => this.Value = Convert.ToBoolean(value);
        public override Type GetValueType()
            => typeof(bool);
        public override StackValue Clone()
            => new BooleanHolder(this.Value);
        /// <summary>
        /// Booleans map to 1 and 0, and AsEmpty reuses this mapping to build its Int32Value.
        /// </summary>
        public override int AsInt32()
            => this.Value ? 1 : 0;
        public override NumberBase AsEmpty()
            => new Int32Value(this.AsInt32());
    }

    /// <summary>
    /// 字符类型：UTF-16
    /// </summary>
    private sealed class CharHolder : StackValue
    {
        private char Value;
        public CharHolder(char value)
            => this.Value = value;
        public override object GetValue()
            => this.Value;
        public override void SetValue(object value)
            => this.Value = Convert.ToChar(value);
        public override Type GetValueType()
            => typeof(char);
        public override StackValue Clone()
            => new CharHolder(this.Value);
        public override sbyte AsSByte()
            => (sbyte)this.Value;
        public override byte AsByte()
            => (byte)this.Value;
        public override short AsInt16()
            => (short)this.Value;
        public override ushort AsUInt16()
            => this.Value;
        public override uint AsUInt32()
            => (uint)this.Value;
        public override int AsInt32()
            => this.Value;
        public override NumberBase AsEmpty()
            => new Int32Value(this.AsInt32());
    }

    /// <summary>
    /// 8位无符号整数
    /// </summary>
    private sealed partial class ByteHolder : StackValue
    {
        private byte Value;
        public override object GetValue()
            => this.Value;
        public override void SetValue(object value)
            => this.Value = Convert.ToByte(value);
        public override Type GetValueType()
            => typeof(byte);
        public override StackValue Clone()
            => new ByteHolder(this.Value);
        public override byte AsByte()
            => this.Value;
        /// <summary>
        /// Bytes above 127 wrap to negative signed bytes, for example 255 gives -1; every wider
        /// conversion zero-extends instead.
        /// </summary>
        public override sbyte AsSByte()
            => (sbyte)this.Value;
        public override short AsInt16()
            => this.Value;
        public override ushort AsUInt16()
            => this.Value;
        public override int AsInt32()
            => this.Value;
        public override uint AsUInt32()
            => this.Value;
        public override NumberBase AsEmpty()
            => new Int32Value(this.AsInt32());
    }

    /// <summary>
    /// 8位有符号整数
    /// </summary>
    private sealed class SByteHolder : StackValue
    {
        private sbyte Value;
        public SByteHolder(sbyte value)
            => this.Value = value;
        public override object GetValue()
            => this.Value;
        public override void SetValue(object value)
            => this.Value = Convert.ToSByte(value);
        public override StackValue Clone()
            => new SByteHolder(this.Value);
        public override sbyte AsSByte()
            => this.Value;
        /// <summary>
        /// Casting to an unsigned type reinterprets the bits: -1 gives 255 here, 65535 from
        /// AsUInt16 and 4294967295 from AsUInt32.
        /// </summary>
        public override byte AsByte()
            => (byte)this.Value;

        public override int AsInt32()
            => this.Value;

        public override short AsInt16()
            => this.Value;

        public override ushort AsUInt16()
            => (ushort)this.Value;

        public override uint AsUInt32()
            => (uint)this.Value;
        public override NumberBase AsEmpty()
            => new Int32Value(this.AsInt32());
    }

    /// <summary>
    /// 32位无符号整数
    /// </summary>
    private sealed class UInt32Value : StackValue
    {
        private uint Value;
        public UInt32Value(uint value)
            => this.Value = value;
        public override object GetValue()
            => this.Value;
        public override void SetValue(object value)
            => this.Value = Convert.ToUInt32(value);
        public override StackValue Clone()
            => new UInt32Value(this.Value);
        public override sbyte AsSByte()
            => (sbyte)this.Value;
        public override byte AsByte()
            => (byte)this.Value;
        /// <summary>
        /// Values of 2147483648 and above reinterpret as negative, so 4294967295 gives -1, and
        /// AsEmpty then stores that -1.
        /// </summary>
        public override int AsInt32()
            => (int)this.Value;
        public override short AsInt16()
            => (short)this.Value;
        public override ushort AsUInt16()
            => (ushort)this.Value;
        public override uint AsUInt32()
            => this.Value;
        public override NumberBase AsEmpty()
            => new Int32Value(this.AsInt32());
    }

    /// <summary>
    /// 64位无符号整数
    /// </summary>
    private sealed partial class UInt64Value : StackValue
    {
        private ulong Value;
        public override object GetValue()
            => this.Value;
        public override void SetValue(object value)
            => this.Value = Convert.ToUInt64(value);
        public override StackValue Clone()
            => new UInt64Value(this.Value);
        public override sbyte AsSByte()
            => (sbyte)this.Value;

        public override byte AsByte()
            => (byte)this.Value;

        /// <summary>
        /// The narrowing conversions keep the low bits, so 4294967296 gives 0 from AsInt32 and
        /// AsUInt32.
        /// </summary>
        public override int AsInt32()
            => (int)this.Value;

        public override short AsInt16()
            => (short)this.Value;

        public override ushort AsUInt16()
            => (ushort)this.Value;

        public override uint AsUInt32()
            => (uint)this.Value;
        public override ulong AsUInt64()
            => this.Value;
        public override long AsInt64()
            => (long)this.Value;
        /// <summary>
        /// Widens through AsInt64, so values of 2^63 and above become negative: the largest ulong
        /// becomes an Int64Value of -1.
        /// </summary>
        public override NumberBase AsEmpty()
            => new Int64Value(this.AsInt64());
    }

    /// <summary>
    /// 对象引用
    /// </summary>
    private sealed partial class ExceptionValue : NumberBase
    {
        /// <summary>
        /// Holds any object reference; Clone copies the reference, so the clone and the original
        /// point at the same object.
        /// </summary>
        private object Value;
        public override object GetValue()
            => this.Value;
        public override bool AsBoolean()
            => this.Value != null;
        public override void SetValue(object value)
            => this.Value = value;
        public override StackValue Clone()
            => new ExceptionValue(this.Value);
        public override TypeCode GetTypeCode()
            => TypeCode.Object;
        /// <summary>
        /// Compares the two stored objects by reference with the object == operator, so two
        /// separate boxes of the same number count as different. Results: 64 when both are the same
        /// reference or both are null; 16 when they differ and right is non-null; 1 when right is
        /// null and left is not. For example, a non-null left against a null right gives 1.
        /// </summary>
        public static StackValue CompareValues(StackValue left, StackValue right)
        {
            var leftValue = left.GetValue();
            var rightValue = right.GetValue();
            int result;
            if (leftValue == rightValue)
                result = 64;
            else if (rightValue != null)
                result = 16;
            else
                result = 1;
            return new Int32Value(result);
        }
    }

    /// <summary>
    /// 指针
    /// </summary>
    private sealed partial class DelegateValue : NumberBase
    {
        /// <summary>
        /// The pointer's declared type, returned by GetValueType and reused as the result type by
        /// PointerDifference.
        /// </summary>
        private Type pointerType;
        /// <summary>
        /// Answers every numeric conversion of this holder, while GetValue and AsBoolean read
        /// pointerValue, so the two fields are read independently.
        /// </summary>
        private StackValue inner;
        private object pointerValue;

        public override unsafe void* AsPointer()
            => Pointer.Unbox(this.pointerValue);

        /// <summary>
        /// Turns a boxed pointer into an integer holder sized to the process: 4-byte pointers give
        /// an Int32Value, otherwise an Int64Value; a null object gives zero.
        /// </summary>
        private static unsafe StackValue CreateFromObject(object value)
        {
            IntPtr size = value == null ? IntPtr.Zero : new IntPtr(Pointer.Unbox(value));
            if (IntPtr.Size == 4)
                return new Int32Value(size.ToInt32());
            else
                return new Int64Value(size.ToInt64());
        }

        /// <summary>
        /// Subtracts right from left, with at least one operand a DelegateValue, left being checked
        /// first; if neither is one, the cast on right throws. The branch follows the pointer's
        /// type code, meaning the process pointer width, and not the operand values.
        /// </summary>
        public static unsafe StackValue PointerDifference(StackValue left, StackValue right, bool @checked, bool unsigned)
        {
            DelegateValue pointer = left as DelegateValue ?? (DelegateValue)right;
            IntPtr difference;
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                int result;
                if (unsigned)
                {
                    // 指针为无符号地址
                    uint lv = left.AsUInt32();
                    uint rv = right.AsUInt32();
                    // In unsigned mode 1 - 2 throws OverflowException when @checked is true;
                    // otherwise it wraps to 4294967295, which the cast to int turns into -1.
                    result = (int)(@checked ? checked(lv - rv) : lv - rv);
                }
                else
                {
                    int lv = left.AsInt32();
                    int rv = right.AsInt32();
                    // Signed subtraction only overflows past the int range, for example
                    // int.MinValue - 1 when @checked is true.
                    result = @checked ? checked(lv - rv) : lv - rv;
                }
                difference = new IntPtr(result);
            }
            else
            {
                long result;
                if (unsigned)
                {
                    ulong lv = left.AsUInt64();
                    ulong rv = right.AsUInt64();
                    // Same rule at 64 bits: the wrapped ulong difference is reinterpreted as a
                    // signed long before it becomes an IntPtr.
                    result = (long)(@checked ? checked(lv - rv) : lv - rv);
                }
                else
                {
                    long lv = left.AsInt64();
                    long rv = right.AsInt64();
                    result = @checked ? checked(lv - rv) : lv - rv;
                }
                difference = new IntPtr(result);
            }
            // The difference is boxed again as a pointer of the same declared type as the
            // DelegateValue operand, so the result carries that type rather than a plain integer
            // type.
            object boxed = Pointer.Box(difference.ToPointer(), pointer.GetValueType());
            return new DelegateValue(boxed, pointer.GetValueType());
        }

        public override ushort AsUInt16()
            => this.inner.AsUInt16();
        public override sbyte AsSByte()
            => this.inner.AsSByte();
        public override long AsInt64()
            => this.inner.AsInt64();
        public override byte AsByte()
            => this.inner.AsByte();
        public override nint ToIntPtr()
            => this.inner.ToIntPtr();
        public override ulong AsUInt64()
            => this.inner.AsUInt64();
        /// <summary>
        /// Derived from the process pointer size rather than from pointerType, which is how
        /// PointerDifference picks its 32-bit or 64-bit path.
        /// </summary>
        public override TypeCode GetTypeCode()
            => IntPtr.Size == 4 ? TypeCode.UInt32 : TypeCode.UInt64;
        public override int AsInt32()
            => this.inner.AsInt32();
        /// <summary>
        /// Null-ness of the boxed pointer decides truth; inner plays no part here.
        /// </summary>
        public override bool AsBoolean()
            => this.pointerValue != null;
        public override object GetValue()
            => this.pointerValue;
        public override float AsSingle()
            => this.inner.AsSingle();
        public override nuint ToUIntPtr()
            => this.inner.ToUIntPtr();
        public override short AsInt16()
            => this.inner.AsInt16();
        public override Type GetValueType()
            => this.pointerType;
        public override uint AsUInt32()
            => this.inner.AsUInt32();
    }
}
