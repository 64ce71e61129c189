/*
 * Holds IL interpreter values behind the ConvertibleValue interface, using nested NumericValue
 * subclasses that either wrap raw data or delegate to another ConvertibleValue. BoxedPointer does
 * native-width pointer arithmetic and passes numeric conversions to an inner value.
 * BoxedStructHolder and ArgumentsValue hold a boxed struct or an array directly. ForwardingHolder,
 * BinaryPair and FieldHolder send their reads and writes to other holders. VolatileValue puts a
 * full memory barrier around each access. Dereference on most of these returns a fresh holder over
 * the same underlying data, and only BoxedStructHolder copies the payload.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

public partial class ILInterpreter
{
    private sealed partial class BoxedPointer : NumericValue
    {
        /// <summary>
        /// Works in 32 or 64 bits depending on GetTypeCode, which reflects IntPtr.Size. When
        /// checkOverflow is set, the checked blocks throw OverflowException on wraparound. For
        /// example, on a 32-bit process with isUnsigned set, 0x1000 + 8 gives 0x1008, which is
        /// boxed as a pointer of the pointer operand's type.
        /// </summary>
        public static unsafe ConvertibleValue Add(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            // Either operand may be the pointer and the other a plain number; the pointer one
            // supplies the pointee type for the result. If neither is a BoxedPointer the cast
            // throws InvalidCastException.
            BoxedPointer pointerOperand;
            if (left is BoxedPointer)
                pointerOperand = (BoxedPointer)left;
            else
                pointerOperand = (BoxedPointer)right;
            // GetTypeCode returns UInt32 only when IntPtr.Size is 4, so this branch is the 32-bit
            // path.
            if (pointerOperand.GetTypeCode() == TypeCode.UInt32)
            {
                int sum32;
                if (isUnsigned)
                {
                    uint leftUnsigned = left.AsUInt32();
                    uint rightUnsigned = right.AsUInt32();
                    uint unsignedSum;
                    if (!checkOverflow)
                    {
                        unsignedSum = leftUnsigned + rightUnsigned;
                    }
                    else
                    {
                        unsignedSum = checked(leftUnsigned + rightUnsigned);
                    }
                    // The cast back to int keeps the bit pattern, so 0xFFFFFFF0u becomes -16. On a
                    // 32-bit process IntPtr turns that back into the same address.
                    sum32 = (int)unsignedSum;
                }
                else
                {
                    int leftSigned = left.AsInt32();
                    int rightSigned = right.AsInt32();
                    int signedSum;
                    if (!checkOverflow)
                    {
                        signedSum = leftSigned + rightSigned;
                    }
                    else
                    {
                        signedSum = checked(leftSigned + rightSigned);
                    }
                    sum32 = signedSum;
                }
                IntPtr address32 = new IntPtr(sum32);
                void* target32 = address32.ToPointer();
                // Both the boxed pointer and the holder take the pointer operand's type, so the
                // pointee type carries over even when the pointer was the right operand.
                return new BoxedPointer(Pointer.Box(target32, pointerOperand.AsType()), pointerOperand.AsType());
            }
            long sum64;
            if (isUnsigned)
            {
                ulong leftUnsigned64 = left.AsUInt64();
                ulong rightUnsigned64 = right.AsUInt64();
                ulong unsignedSum64;
                if (!checkOverflow)
                {
                    unsignedSum64 = leftUnsigned64 + rightUnsigned64;
                }
                else
                {
                    unsignedSum64 = checked(leftUnsigned64 + rightUnsigned64);
                }
                // The cast reinterprets the bits, so an unsigned sum above long.MaxValue becomes
                // negative but still names the same 64-bit address.
                sum64 = (long)unsignedSum64;
            }
            else
            {
                long leftSigned64 = left.AsInt64();
                long rightSigned64 = right.AsInt64();
                long signedSum64;
                if (!checkOverflow)
                {
                    signedSum64 = leftSigned64 + rightSigned64;
                }
                else
                {
                    signedSum64 = checked(leftSigned64 + rightSigned64);
                }
                sum64 = signedSum64;
            }
            IntPtr address64 = new IntPtr(sum64);
            void* target64 = address64.ToPointer();
            return new BoxedPointer(Pointer.Box(target64, pointerOperand.AsType()), pointerOperand.AsType());
        }

        /// <summary>
        /// Builds a new holder over the same boxed pointer and type. No memory is read through the
        /// pointer.
        /// </summary>
        public override ConvertibleValue Dereference()
        {
            return new BoxedPointer(boxedValue, valueType);
        }

        /// <summary>
        /// The numeric conversions that follow all delegate to inner, so the value a pointer
        /// reports as a number comes from that object and not from boxedValue.
        /// </summary>
        public override int AsInt32()
        {
            return inner.AsInt32();
        }

        /// <summary>
        /// Turns a boxed pointer into a plain integer value whose size matches the process. A null
        /// box counts as address zero. For example, on a 64-bit process a pointer at 0x7FF0 becomes
        /// an Int64Constant holding 0x7FF0.
        /// </summary>
        private static unsafe ConvertibleValue WrapPointer(object boxed)
        {
            IntPtr unboxed;
            if (boxed == null)
                unboxed = IntPtr.Zero;
            else
                unboxed = (IntPtr)Pointer.Unbox(boxed);
            IntPtr address = unboxed;
            // On a 32-bit process ToInt32 cannot overflow, because the address already fits in 32
            // bits.
            if (IntPtr.Size == 4)
                return new IntValue(address.ToInt32());
            return new Int64Constant(address.ToInt64());
        }

        public override IntPtr AsNativeInt()
        {
            return inner.AsNativeInt();
        }

        public override float AsSingle()
        {
            return inner.AsSingle();
        }

        public override byte AsByte()
        {
            return inner.AsByte();
        }

        public override UIntPtr AsUIntPtr()
        {
            return inner.AsUIntPtr();
        }

        public override double AsDouble()
        {
            return inner.AsDouble();
        }

        public override object ReadAs(Type type, bool isUnsigned)
        {
            return inner.ReadAs(type, isUnsigned);
        }

        public override ushort AsUInt16()
        {
            return inner.AsUInt16();
        }

        public override sbyte AsSByte()
        {
            return inner.AsSByte();
        }

        /// <summary>
        /// Computes left minus right, so operand order matters even when the pointer is the right
        /// operand. For example, on 64-bit with isUnsigned false, 0x2000 - 0x10 gives 0x1FF0. With
        /// checkOverflow and isUnsigned both set, 4u - 8u throws OverflowException instead of
        /// wrapping.
        /// </summary>
        public static unsafe ConvertibleValue Subtract(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            BoxedPointer pointerOperand;
            if (left is BoxedPointer)
                pointerOperand = (BoxedPointer)left;
            else
                pointerOperand = (BoxedPointer)right;
            if (pointerOperand.GetTypeCode() == TypeCode.UInt32)
            {
                if (isUnsigned)
                {
                    uint leftUnsigned = left.AsUInt32();
                    uint rightUnsigned = right.AsUInt32();
                    uint unsignedDifference;
                    if (!checkOverflow)
                    {
                        unsignedDifference = leftUnsigned - rightUnsigned;
                    }
                    else
                    {
                        unsignedDifference = checked(leftUnsigned - rightUnsigned);
                    }
                    // Same bit reinterpretation as in Add: an unsigned borrow such as 4u - 8u left
                    // unchecked gives 0xFFFFFFFC, which becomes -4.
                    int unsignedResult = (int)unsignedDifference;
                    IntPtr unsignedAddress = new IntPtr(unsignedResult);
                    void* unsignedTarget = unsignedAddress.ToPointer();
                    return new BoxedPointer(Pointer.Box(unsignedTarget, pointerOperand.AsType()), pointerOperand.AsType());
                }
                int leftSigned = left.AsInt32();
                int rightSigned = right.AsInt32();
                int signedDifference;
                if (!checkOverflow)
                {
                    signedDifference = leftSigned - rightSigned;
                }
                else
                {
                    signedDifference = checked(leftSigned - rightSigned);
                }
                int signedResult = signedDifference;
                IntPtr signedAddress = new IntPtr(signedResult);
                void* signedTarget = signedAddress.ToPointer();
                return new BoxedPointer(Pointer.Box(signedTarget, pointerOperand.AsType()), pointerOperand.AsType());
            }
            long difference64;
            if (isUnsigned)
            {
                ulong leftUnsigned64 = left.AsUInt64();
                ulong rightUnsigned64 = right.AsUInt64();
                ulong unsignedDifference64;
                if (!checkOverflow)
                {
                    unsignedDifference64 = leftUnsigned64 - rightUnsigned64;
                }
                else
                {
                    unsignedDifference64 = checked(leftUnsigned64 - rightUnsigned64);
                }
                difference64 = (long)unsignedDifference64;
            }
            else
            {
                long leftSigned64 = left.AsInt64();
                long rightSigned64 = right.AsInt64();
                long signedDifference64;
                if (!checkOverflow)
                {
                    signedDifference64 = leftSigned64 - rightSigned64;
                }
                else
                {
                    signedDifference64 = checked(leftSigned64 - rightSigned64);
                }
                difference64 = signedDifference64;
            }
            IntPtr address64 = new IntPtr(difference64);
            void* target64 = address64.ToPointer();
            return new BoxedPointer(Pointer.Box(target64, pointerOperand.AsType()), pointerOperand.AsType());
        }

        public override short AsInt16()
        {
            return inner.AsInt16();
        }

        /// <summary>
        /// Reports the native pointer width as an unsigned code. Add and Subtract branch on this
        /// value to choose between 32-bit and 64-bit arithmetic.
        /// </summary>
        public override TypeCode GetTypeCode()
        {
            if (IntPtr.Size == 4)
            {
                return TypeCode.UInt32;
            }
            return TypeCode.UInt64;
        }

        /// <summary>
        /// Gives back the raw address held in the boxed System.Reflection.Pointer.
        /// </summary>
        public override unsafe void* AsPointer()
        {
            return Pointer.Unbox(boxedValue);
        }
    }

    private sealed partial class BoxedStructHolder : NumericValue
    {
        /// <summary>
        /// Either null or a boxed value type; SetValue enforces this.
        /// </summary>
        private object boxedValue;

        public override Type AsType()
        {
            // Always reports ValueType, never the runtime type of the boxed struct.
            return typeof(ValueType);
        }

        public override object GetValue()
        {
            return boxedValue;
        }

        /// <summary>
        /// Makes a shallow copy. It creates a default instance of the same struct type, then copies
        /// every public and non-public instance field by reflection. Fields of reference type still
        /// point at the same objects after the copy. A null holder yields a new holder of null, and
        /// the loop does nothing.
        /// </summary>
        public override ConvertibleValue Dereference()
        {
            object copy;
            FieldInfo[] array;
            if (boxedValue != null)
            {
                Type type = boxedValue.GetType();
                FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                array = fields;
                copy = Activator.CreateInstance(type);
            }
            else
            {
                copy = null;
                array = Array.Empty<FieldInfo>();
            }
            for (int i = 0; i < array.Length; i++)
            {
                FieldInfo fieldInfo = array[i];
                // FieldInfo.SetValue on a boxed struct changes that box in place, which is what
                // fills in the copy here.
                fieldInfo.SetValue(copy, fieldInfo.GetValue(boxedValue));
            }
            return new BoxedStructHolder(copy);
        }

        public override void SetValue(object value)
        {
            // Null is accepted. A boxed int passes, while a string throws ArgumentException.
            if (value != null && value as ValueType == null)
            {
                throw new ArgumentException();
            }
            boxedValue = value;
        }
    }

    private sealed partial class ArgumentsValue : NumericValue
    {
        /// <summary>
        /// Dereference and SetValue share this reference; the array is never copied.
        /// </summary>
        private Array array;

        public override bool AsBoolean()
        {
            // Reports whether an array is present, not whether it has any elements.
            return array != null;
        }

        public override ConvertibleValue Dereference()
        {
            return new ArgumentsValue(array);
        }

        public override void SetValue(object value)
        {
            // A value that is not an Array throws InvalidCastException, and null clears the field.
            array = (Array)value;
        }

        public override object GetValue()
        {
            return array;
        }

        public override Type AsType()
        {
            return typeof(Array);
        }
    }

    /// <summary>
    /// Subclasses report a value present unless they override this.
    /// </summary>
    private abstract class BaseHolder : NumericValue
    {
        public override bool HasValue()
        {
            return true;
        }
    }

    private sealed partial class ForwardingHolder : BaseHolder
    {
        /// <summary>
        /// Reads and writes pass through to this value, so changes made through a copy from
        /// Dereference still reach it.
        /// </summary>
        private ConvertibleValue target;

        public override bool AsBoolean()
        {
            // True only once a target is set. The other members here would throw
            // NullReferenceException without one.
            return target != null;
        }

        public override void SetValue(object value)
        {
            target.SetValue(value);
        }

        public override Type AsType()
        {
            return target.AsType();
        }

        public override ConvertibleValue Dereference()
        {
            return new ForwardingHolder(target);
        }

        public override void SetField(FieldInfo field, object value)
        {
            target.SetField(field, value);
        }

        public override object GetValue()
        {
            return target.GetValue();
        }
    }

    /// <summary>
    /// Each read takes the value first and then issues a full barrier. Each write issues the
    /// barrier first and then stores. This keeps later memory operations from moving ahead of a
    /// read and earlier ones from moving past a write.
    /// </summary>
    private sealed class VolatileValue : NumericValue
    {
        private ConvertibleValue source;

        public override double AsDouble()
        {
            double result = source.AsDouble();
            Thread.MemoryBarrier();
            return result;
        }

        public override short AsInt16()
        {
            short result = source.AsInt16();
            Thread.MemoryBarrier();
            return result;
        }

        public override int AsInt32()
        {
            int result = source.AsInt32();
            Thread.MemoryBarrier();
            return result;
        }

        /// <summary>
        /// Type queries (GetTypeCode, AsType, HasValue) read only type information and skip the
        /// barrier.
        /// </summary>
        public override TypeCode GetTypeCode()
        {
            return source.GetTypeCode();
        }

        public override ulong AsUInt64()
        {
            ulong result = source.AsUInt64();
            Thread.MemoryBarrier();
            return result;
        }

        public override long AsInt64()
        {
            long result = source.AsInt64();
            Thread.MemoryBarrier();
            return result;
        }

        public override object GetValue()
        {
            object result = source.GetValue();
            Thread.MemoryBarrier();
            return result;
        }

        /// <summary>
        /// Returns itself rather than the source, so a caller that asks for a primitive still goes
        /// through the barriers.
        /// </summary>
        public override NumericValue AsPrimitive()
        {
            return this;
        }

        public override bool AsBoolean()
        {
            bool result = source.AsBoolean();
            Thread.MemoryBarrier();
            return result;
        }

        public override bool HasValue()
        {
            return source.HasValue();
        }

        public override void SetValue(object value)
        {
            Thread.MemoryBarrier();
            source.SetValue(value);
        }

        public override float AsSingle()
        {
            float result = source.AsSingle();
            Thread.MemoryBarrier();
            return result;
        }

        public override uint AsUInt32()
        {
            uint result = source.AsUInt32();
            Thread.MemoryBarrier();
            return result;
        }

        public override ConvertibleValue Dereference()
        {
            // A volatile access cannot be copied into a new holder, so this throws.
            throw new InvalidOperationException();
        }

        public override Type AsType()
        {
            return source.AsType();
        }

        public override byte AsByte()
        {
            byte result = source.AsByte();
            Thread.MemoryBarrier();
            return result;
        }

        public override sbyte AsSByte()
        {
            sbyte result = source.AsSByte();
            Thread.MemoryBarrier();
            return result;
        }

        public override ushort AsUInt16()
        {
            ushort result = source.AsUInt16();
            Thread.MemoryBarrier();
            return result;
        }

        public override void SetField(FieldInfo field, object value)
        {
            Thread.MemoryBarrier();
            source.SetField(field, value);
        }
    }

    /// <summary>
    /// Reads come only from first, while SetValue updates both members.
    /// </summary>
    private sealed class BinaryPair : BaseHolder
    {
        private ConvertibleValue second;

        private ConvertibleValue first;

        public override bool AsBoolean()
        {
            // Depends only on first; second may be null here.
            return first != null;
        }

        public override Type AsType()
        {
            return first.AsType();
        }

        public override ConvertibleValue Dereference()
        {
            // The new pair shares the same two members, so writes through it reach the same
            // places.
            return new BinaryPair(first, second);
        }

        public override object GetValue()
        {
            return first.GetValue();
        }

        /// <summary>
        /// Writes first, then copies back whatever first now holds into second. This keeps second
        /// equal to first even if first converts the stored value.
        /// </summary>
        public override void SetValue(object value)
        {
            first.SetValue(value);
            second.SetValue(first.GetValue());
        }

        public BinaryPair(ConvertibleValue first, ConvertibleValue second)
        {
            this.first = first;
            this.second = second;
        }
    }

    private sealed partial class FieldHolder : BaseHolder
    {
        /// <summary>
        /// Value that owns the field. Reads may go through native memory, but writes always go to
        /// owner.SetField.
        /// </summary>
        private ConvertibleValue owner;

        private FieldInfo field;

        public override ConvertibleValue Dereference()
        {
            return new FieldHolder(field, owner);
        }

        public override Type AsType()
        {
            return field.FieldType;
        }

        /// <summary>
        /// When the owner is a pointer and the field belongs to a struct, the struct is copied out
        /// of native memory with Marshal.PtrToStructure at the owner's address before the field is
        /// read. Otherwise the field is read from the owner's managed value. In the pointer case a
        /// change made after the read is not reflected in the copy.
        /// </summary>
        public override object GetValue()
        {
            object value = null;
            if (!owner.AsType().IsPointer || !field.DeclaringType.IsValueType)
            {
                value = owner.GetValue();
            }
            else
            {
                IntPtr ptr = owner.AsNativeInt();
                value = Marshal.PtrToStructure(ptr, field.DeclaringType);
            }
            return field.GetValue(value);
        }

        /// <summary>
        /// Writes go to the owner rather than to a local copy, so struct owners see the change.
        /// </summary>
        public override void SetValue(object value)
        {
            owner.SetField(field, value);
        }
    }

    private sealed partial class ArrayElementAccessor : BaseHolder
    {
        private int index;

        private Array array;
    }
}
