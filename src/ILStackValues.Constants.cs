/*
 * Value holders nested in ILStackValues, each wrapping a double, string, small integer, bool,
 * char, object reference or boxed pointer, and exposing it through As* conversion overrides,
 * GetValue/SetValue, a Dereference that builds a fresh holder, and often an AsPrimitive that
 * widens to IntValue or Int64Constant. Static helpers on DoubleConstant, ObjectValue and
 * BoxedPointer take two ConvertibleValue operands and return a new holder rather than changing
 * either operand. The compare helpers encode their result as an IntValue holding 8 for equal, 2
 * for less and 16 for greater, with ObjectValue reading 16 as a null second operand.
 */
using System;
using System.Reflection;

public partial class ILStackValues
{
    private sealed partial class DoubleConstant : ILStackValues.NumericValue
    {
        /// <summary>
        /// Divides two values as doubles. When isUnsigned is set, each operand first passes through
        /// AsValue. Division by zero raises no exception: 1/0 gives +Infinity
        /// and 0/0 gives NaN, and either is wrapped as it stands.
        /// </summary>
        public static ILStackValues.ConvertibleValue Divide(ILStackValues.ConvertibleValue left, ILStackValues.ConvertibleValue right, bool isUnsigned)
        {
            // With isUnsigned set, each operand's double is read from what AsValue returns;
            // otherwise the operand's own AsDouble is used directly.
            ILStackValues.ConvertibleValue dividend = isUnsigned ? left.AsValue() : left;
            double numerator = dividend.AsDouble();
            ILStackValues.ConvertibleValue divisor = isUnsigned ? right.AsValue() : right;
            double denominator = divisor.AsDouble();
            // Division is done in double arithmetic, so 7 and 2 give DoubleConstant 3.5 with no
            // truncation toward zero.
            return new ILStackValues.DoubleConstant(numerator / denominator);
        }

        /// <summary>
        /// Narrowing rounds to the nearest float; a double beyond float range becomes an infinity.
        /// </summary>
        public override float AsSingle()
        {
            return (float)this.doubleValue;
        }

        /// <summary>
        /// The fraction is dropped toward zero, so 3.9 gives 3; in an unchecked context an
        /// out-of-range double gives an unspecified byte.
        /// </summary>
        public override byte AsByte()
        {
            return (byte)this.doubleValue;
        }

        public override char AsChar()
        {
            // The double is narrowed to a 16-bit ushort before it becomes a char, so 65.7 gives
            // 65, which is 'A'.
            return (char)(ushort)this.doubleValue;
        }

        /// <summary>
        /// The sum is computed in double, so adding two values near double.MaxValue yields
        /// +Infinity instead of throwing.
        /// </summary>
        public static ILStackValues.ConvertibleValue Add(ILStackValues.ConvertibleValue left, ILStackValues.ConvertibleValue right, bool isChecked, bool isUnsigned)
        {
            ILStackValues.ConvertibleValue first = isUnsigned ? left.AsValue() : left;
            double firstValue = first.AsDouble();
            ILStackValues.ConvertibleValue second = isUnsigned ? right.AsValue() : right;
            double secondValue = second.AsDouble();
            return new ILStackValues.DoubleConstant(firstValue + secondValue);
        }

        public static ILStackValues.ConvertibleValue CompareValues(ILStackValues.ConvertibleValue left, ILStackValues.ConvertibleValue right, bool isUnsigned)
        {
            ILStackValues.ConvertibleValue first = isUnsigned ? left.AsValue() : left;
            double firstValue = first.AsDouble();
            ILStackValues.ConvertibleValue second = isUnsigned ? right.AsValue() : right;
            double secondValue = second.AsDouble();
            // 8 = equal, 2 = less (or unordered), 16 = greater
            int flags;
            // Equality is tested first, then "not greater" takes the 2 branch, so NaN, which fails
            // both == and >, lands on 2. Example: 3 vs 5 gives 2, 5 vs 3 gives 16, NaN vs 1 gives
            // 2.
            if (firstValue == secondValue)
            {
                flags = 8;
            }
            else if (!(firstValue > secondValue))
            {
                flags = 2;
            }
            else
            {
                flags = 16;
            }
            // The flag goes back as a new IntValue, so callers read it through the same integer
            // conversions as any other value.
            return new ILStackValues.IntValue(flags);
        }

        public override long AsInt64()
        {
            // The cast truncates toward zero, so -2.7 gives -2; NaN or a value outside the long
            // range is unspecified in an unchecked context.
            return (long)this.doubleValue;
        }

        public override object GetValue()
        {
            return this.doubleValue;
        }
    }

    [Serializable]
    private sealed partial class StringConstant : ILStackValues.NumericValue
    {
        public override ILStackValues.ConvertibleValue Dereference()
        {
            // The new holder starts with the same string, but SetValue on either holder only
            // replaces that holder's own field.
            return new ILStackValues.StringConstant(this.stringValue);
        }

        public override bool AsBoolean()
        {
            // Any non-null string counts as true, whatever its content.
            return this.stringValue != null;
        }

        public override string ToString()
        {
            return this.stringValue;
        }

        public override void SetValue(object value)
        {
            // Convert.ToString on a null object returns String.Empty, so the explicit check is
            // what keeps null distinct, and AsBoolean depends on that.
            this.stringValue = value == null ? null : Convert.ToString(value);
        }

        public override object GetValue()
        {
            return this.stringValue;
        }

        public override TypeCode GetTypeCode()
        {
            // Reports TypeCode.Object rather than TypeCode.String, the same code ObjectValue
            // returns.
            return TypeCode.Object;
        }

        public override Type AsType()
        {
            return typeof(string);
        }

        private string stringValue;
    }

    /// <summary>
    /// Holds a short; wider signed views sign-extend it and narrower or unsigned views reinterpret
    /// its bits.
    /// </summary>
    [Serializable]
    private sealed class Int16Constant : ILStackValues.ConvertibleValue
    {
        /// <summary>
        /// Sign-extends, so -1 stays -1.
        /// </summary>
        public override int AsInt32()
        {
            return this.value;
        }

        public override byte AsByte()
        {
            // Keeps only the low 8 bits: -1 gives 255 and 300 gives 44.
            return (byte)this.value;
        }

        public override ILStackValues.ConvertibleValue Dereference()
        {
            return new ILStackValues.Int16Constant(this.value);
        }

        public override ushort AsUInt16()
        {
            // Reinterprets the 16 bits, so -1 gives 65535.
            return (ushort)this.value;
        }

        public Int16Constant(short initial)
        {
            this.value = initial;
        }

        public override Type AsType()
        {
            return typeof(short);
        }

        public override sbyte AsSByte()
        {
            return (sbyte)this.value;
        }

        public override ILStackValues.NumericValue AsPrimitive()
        {
            // Widens through AsInt32, so the sign survives: -5 becomes IntValue(-5).
            return new ILStackValues.IntValue(this.AsInt32());
        }

        public override void SetValue(object value)
        {
            // Convert.ToInt16 throws OverflowException outside -32768..32767 and rounds fractional
            // doubles to the nearest even number, so 2.5 stores 2.
            this.value = Convert.ToInt16(value);
        }

        public override object GetValue()
        {
            return this.value;
        }

        public override uint AsUInt32()
        {
            // Sign-extends and then reinterprets, so -1 gives 4294967295.
            return (uint)this.value;
        }

        public override short AsInt16()
        {
            return this.value;
        }

        private short value;
    }

    [Serializable]
    private sealed partial class UInt16Constant : ILStackValues.ConvertibleValue
    {
        public override ILStackValues.NumericValue AsPrimitive()
        {
            // Zero-extends, so 65535 becomes IntValue(65535), unlike Int16Constant, where the same
            // bits give -1.
            return new ILStackValues.IntValue(this.AsInt32());
        }

        public override void SetValue(object value)
        {
            // Convert.ToUInt16 throws OverflowException for negatives or values above 65535.
            this.ushortValue = Convert.ToUInt16(value);
        }

        public override ILStackValues.ConvertibleValue Dereference()
        {
            return new ILStackValues.UInt16Constant(this.ushortValue);
        }

        public override short AsInt16()
        {
            // Reinterprets the bits, so 65535 gives -1 and 32768 gives -32768.
            return (short)this.ushortValue;
        }

        public override sbyte AsSByte()
        {
            // Keeps the low 8 bits as signed, so 200 gives -56.
            return (sbyte)this.ushortValue;
        }

        public override int AsInt32()
        {
            return this.ushortValue;
        }

        public override Type AsType()
        {
            return typeof(ushort);
        }

        public override uint AsUInt32()
        {
            return this.ushortValue;
        }

        public override byte AsByte()
        {
            return (byte)this.ushortValue;
        }

        public override object GetValue()
        {
            return this.ushortValue;
        }

        public override ushort AsUInt16()
        {
            return this.ushortValue;
        }

        private ushort ushortValue;
    }

    [Serializable]
    private sealed partial class BoolValue : ILStackValues.ConvertibleValue
    {
        public override ILStackValues.ConvertibleValue Dereference()
        {
            return new ILStackValues.BoolValue(this.boolValue);
        }

        public override void SetValue(object value)
        {
            // Convert.ToBoolean treats any nonzero number as true and accepts only "True" or
            // "False" from strings, otherwise throwing FormatException.
            this.boolValue = Convert.ToBoolean(value);
        }

        public override int AsInt32()
        {
            // Maps true to 1 and false to 0, and AsPrimitive relies on this mapping.
            return this.boolValue ? 1 : 0;
        }

        public override ILStackValues.NumericValue AsPrimitive()
        {
            return new ILStackValues.IntValue(this.AsInt32());
        }

        public override object GetValue()
        {
            return this.boolValue;
        }

        private bool boolValue;
    }

    [Serializable]
    private sealed partial class CharConstant : ILStackValues.ConvertibleValue
    {
        public override uint AsUInt32()
        {
            return this.charValue;
        }

        public override ushort AsUInt16()
        {
            return this.charValue;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)this.charValue;
        }

        public override int AsInt32()
        {
            return this.charValue;
        }

        public override short AsInt16()
        {
            return (short)this.charValue;
        }

        public override object GetValue()
        {
            return this.charValue;
        }

        public override byte AsByte()
        {
            return (byte)this.charValue;
        }

        public override ILStackValues.NumericValue AsPrimitive()
        {
            return new ILStackValues.IntValue(this.AsInt32());
        }

        public override ILStackValues.ConvertibleValue Dereference()
        {
            return new ILStackValues.CharConstant(this.charValue);
        }

        public override Type AsType()
        {
            return typeof(char);
        }

        public override void SetValue(object value)
        {
            // Convert.ToChar takes integers in 0..65535 or a one-character string; a double throws
            // InvalidCastException.
            this.charValue = Convert.ToChar(value);
        }

        private char charValue;
    }

    /// <summary>
    /// Holds a byte; every wider view zero-extends it, while AsSByte reinterprets the bits, so 200
    /// gives -56.
    /// </summary>
    [Serializable]
    private sealed class ByteConstant : ILStackValues.ConvertibleValue
    {
        public override Type AsType()
        {
            return typeof(byte);
        }

        public override byte AsByte()
        {
            return this.value;
        }

        public override void SetValue(object value)
        {
            // Convert.ToByte throws OverflowException outside 0..255.
            this.value = Convert.ToByte(value);
        }

        public override sbyte AsSByte()
        {
            return (sbyte)this.value;
        }

        public override ILStackValues.NumericValue AsPrimitive()
        {
            return new ILStackValues.IntValue(this.AsInt32());
        }

        public override uint AsUInt32()
        {
            return this.value;
        }

        public override short AsInt16()
        {
            return this.value;
        }

        public override ushort AsUInt16()
        {
            return this.value;
        }

        public override object GetValue()
        {
            return this.value;
        }

        public override ILStackValues.ConvertibleValue Dereference()
        {
            return new ILStackValues.ByteConstant(this.value);
        }

        public override int AsInt32()
        {
            return this.value;
        }

        public ByteConstant(byte initial)
        {
            this.value = initial;
        }

        private byte value;
    }

    [Serializable]
    private sealed partial class SByteConstant : ILStackValues.ConvertibleValue
    {
        public override object GetValue()
        {
            return this.sbyteValue;
        }

        public override int AsInt32()
        {
            return this.sbyteValue;
        }

        public override ILStackValues.NumericValue AsPrimitive()
        {
            // Sign-extends, so -3 becomes IntValue(-3).
            return new ILStackValues.IntValue(this.AsInt32());
        }

        public override void SetValue(object value)
        {
            this.sbyteValue = Convert.ToSByte(value);
        }

        public override uint AsUInt32()
        {
            // Sign-extends and then reinterprets, so -1 gives 4294967295.
            return (uint)this.sbyteValue;
        }

        public override ILStackValues.ConvertibleValue Dereference()
        {
            return new ILStackValues.SByteConstant(this.sbyteValue);
        }

        public override short AsInt16()
        {
            return this.sbyteValue;
        }

        public override ushort AsUInt16()
        {
            // -1 gives 65535, for the same sign-extension reason as AsUInt32.
            return (ushort)this.sbyteValue;
        }

        public override byte AsByte()
        {
            // Reinterprets the bits, so -1 gives 255.
            return (byte)this.sbyteValue;
        }

        public override sbyte AsSByte()
        {
            return this.sbyteValue;
        }

        public override Type AsType()
        {
            return typeof(sbyte);
        }

        private sbyte sbyteValue;
    }

    /// <summary>
    /// Holds a uint; narrower and signed views all truncate or reinterpret its bits without range
    /// checks.
    /// </summary>
    [Serializable]
    private sealed class UInt32Constant : ILStackValues.ConvertibleValue
    {
        public override Type AsType()
        {
            return typeof(uint);
        }

        public override ILStackValues.ConvertibleValue Dereference()
        {
            return new ILStackValues.UInt32Constant(this.value);
        }

        public override uint AsUInt32()
        {
            return this.value;
        }

        public override int AsInt32()
        {
            // Values above int.MaxValue wrap, so 4294967295 gives -1.
            return (int)this.value;
        }

        public override short AsInt16()
        {
            // Keeps the low 16 bits, so 65536 gives 0.
            return (short)this.value;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)this.value;
        }

        public override object GetValue()
        {
            return this.value;
        }

        public override void SetValue(object value)
        {
            this.value = Convert.ToUInt32(value);
        }

        public override ILStackValues.NumericValue AsPrimitive()
        {
            // Goes through AsInt32, so large values turn negative: 3000000000 becomes
            // IntValue(-1294967296).
            return new ILStackValues.IntValue(this.AsInt32());
        }

        public override ushort AsUInt16()
        {
            return (ushort)this.value;
        }

        public override byte AsByte()
        {
            return (byte)this.value;
        }

        public UInt32Constant(uint initial)
        {
            this.value = initial;
        }

        private uint value;
    }

    /// <summary>
    /// Holds a ulong; it is the one shown holder whose AsPrimitive widens to Int64Constant instead
    /// of IntValue.
    /// </summary>
    [Serializable]
    private sealed class UInt64Constant : ILStackValues.ConvertibleValue
    {
        public override ILStackValues.NumericValue AsPrimitive()
        {
            // The cast to long reinterprets the bits, so ulong.MaxValue becomes Int64Constant(-1).
            return new ILStackValues.Int64Constant(this.AsInt64());
        }

        public override void SetValue(object value)
        {
            // Convert.ToUInt64 throws OverflowException for negative input.
            this.value = Convert.ToUInt64(value);
        }

        public override ILStackValues.ConvertibleValue Dereference()
        {
            return new ILStackValues.UInt64Constant(this.value);
        }

        public override int AsInt32()
        {
            // Keeps the low 32 bits, so 4294967296 gives 0.
            return (int)this.value;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)this.value;
        }

        public override ulong AsUInt64()
        {
            return this.value;
        }

        public override byte AsByte()
        {
            return (byte)this.value;
        }

        public override ushort AsUInt16()
        {
            return (ushort)this.value;
        }

        public override short AsInt16()
        {
            return (short)this.value;
        }

        public override uint AsUInt32()
        {
            return (uint)this.value;
        }

        public override long AsInt64()
        {
            return (long)this.value;
        }

        public override object GetValue()
        {
            return this.value;
        }

        public UInt64Constant(ulong initial)
        {
            this.value = initial;
        }

        private ulong value;
    }

    [Serializable]
    private sealed class ObjectValue : ILStackValues.NumericValue
    {
        public static ILStackValues.ConvertibleValue CompareObjects(ILStackValues.ConvertibleValue left, ILStackValues.ConvertibleValue right)
        {
            // Both operands are read through GetValue, and == on object compares references, so
            // two holders of the same string instance give 8. Numbers boxed by separate GetValue
            // calls are different objects and give 2.
            object first = left.GetValue();
            object second = right.GetValue();
            // 8 = same reference, 16 = second is null, 2 = otherwise
            int flags;
            // Both null gives 8 from this first test. First non-null with second null gives 16.
            // First null with second non-null falls through to 2.
            if (first == second)
            {
                flags = 8;
            }
            else if (second == null)
            {
                flags = 16;
            }
            else
            {
                flags = 2;
            }
            return new ILStackValues.IntValue(flags);
        }

        public override ILStackValues.ConvertibleValue Dereference()
        {
            // The copy holds the same object reference, so changes made inside that object show
            // through both holders; SetValue only replaces this holder's field.
            return new ILStackValues.ObjectValue(this.value);
        }

        public override Type AsType()
        {
            return typeof(object);
        }

        public override void SetValue(object value)
        {
            this.value = value;
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        public override object GetValue()
        {
            return this.value;
        }

        public override bool AsBoolean()
        {
            // Any non-null reference counts as true.
            return this.value != null;
        }

        public ObjectValue(object initial)
        {
            this.value = initial;
        }

        private object value;
    }

    [Serializable]
    private sealed partial class BoxedPointer : ILStackValues.NumericValue
    {
        public override ushort AsUInt16()
        {
            // The numeric views come from inner, while GetValue, AsBoolean and AsPointer read
            // boxedValue instead.
            return this.inner.AsUInt16();
        }

        public override byte AsByte()
        {
            return this.inner.AsByte();
        }

        public override bool AsBoolean()
        {
            // Only boxedValue is tested here; inner plays no part in truthiness.
            return this.boxedValue != null;
        }

        public override sbyte AsSByte()
        {
            return this.inner.AsSByte();
        }

        public override ILStackValues.ConvertibleValue Dereference()
        {
            // The copy is built from the same boxedValue object and the same value type, so both holders
            // refer to one boxed pointer.
            return new ILStackValues.BoxedPointer(this.boxedValue, this.valueType);
        }

        public override short AsInt16()
        {
            return this.inner.AsInt16();
        }

        public override Type AsType()
        {
            // Returns the stored type unchanged, and Dereference passes it on to the copy.
            return this.valueType;
        }

        public static ILStackValues.ConvertibleValue CompareMixed(ILStackValues.ConvertibleValue left, ILStackValues.ConvertibleValue right, bool isUnsigned)
        {
            // The pointer operand is taken from left if it is a BoxedPointer, otherwise right is cast to
            // BoxedPointer. If neither side is a BoxedPointer, the cast throws InvalidCastException.
            ILStackValues.BoxedPointer pointer = (left as ILStackValues.BoxedPointer) ?? (ILStackValues.BoxedPointer)right;
            // 8 = equal, 2 = less, 16 = greater
            int flags;
            // A UInt32 type code on the pointer operand selects a 32-bit comparison of both
            // operands; any other code compares them as 64-bit. Example: with isUnsigned set, left
            // -1 and right 1 read as 4294967295 and 1, giving 16; the signed path gives 2.
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                if (isUnsigned)
                {
                    uint first = left.AsUInt32();
                    uint second = right.AsUInt32();
                    // Equality is already excluded here, so the <= test that follows means
                    // strictly less.
                    if (first == second)
                    {
                        flags = 8;
                    }
                    else if (first <= second)
                    {
                        flags = 2;
                    }
                    else
                    {
                        flags = 16;
                    }
                }
                else
                {
                    int first = left.AsInt32();
                    int second = right.AsInt32();
                    if (first == second)
                    {
                        flags = 8;
                    }
                    else if (first <= second)
                    {
                        flags = 2;
                    }
                    else
                    {
                        flags = 16;
                    }
                }
            }
            else if (isUnsigned)
            {
                // The 64-bit paths read both operands through AsUInt64 or AsInt64, whichever side
                // holds the pointer.
                ulong first = left.AsUInt64();
                ulong second = right.AsUInt64();
                if (first == second)
                {
                    flags = 8;
                }
                else if (first <= second)
                {
                    flags = 2;
                }
                else
                {
                    flags = 16;
                }
            }
            else
            {
                long first = left.AsInt64();
                long second = right.AsInt64();
                if (first == second)
                {
                    flags = 8;
                }
                else if (first <= second)
                {
                    flags = 2;
                }
                else
                {
                    flags = 16;
                }
            }
            return new ILStackValues.IntValue(flags);
        }

        /// <summary>
        /// Pointer.Unbox expects boxedValue to be a boxed System.Reflection.Pointer. Any other object
        /// makes it throw ArgumentException.
        /// </summary>
        public override unsafe void* AsPointer()
        {
            return Pointer.Unbox(this.boxedValue);
        }

        public override object ReadAs(Type targetType, bool isUnsigned)
        {
            // Delegates entirely to inner, so the result depends only on inner's value and not on
            // boxedValue.
            return this.inner.ReadAs(targetType, isUnsigned);
        }

        public override object GetValue()
        {
            return this.boxedValue;
        }

        public override int AsInt32()
        {
            return this.inner.AsInt32();
        }

        public override double AsDouble()
        {
            // Delegates to inner, like the integer views.
            return this.inner.AsDouble();
        }

        /// <summary>
        /// Reported by AsType and carried over by Dereference.
        /// </summary>
        private Type valueType;

        /// <summary>
        /// Target of every numeric conversion and of ReadAs on this holder.
        /// </summary>
        private ILStackValues.ConvertibleValue inner;

        /// <summary>
        /// Returned by GetValue, tested by AsBoolean, unboxed by AsPointer and shared by
        /// Dereference copies.
        /// </summary>
        private object boxedValue;
    }
}
