/*
 * Nested accessor classes of Accessors that expose a struct, an array, a field or array slot, a
 * method, a native pointer or an enum through the common AccessorBase/ValueBase members. Each
 * Resolve builds a fresh accessor of the same kind over the current state, except BoxedValue,
 * which refuses, and HandleValue, which first copies its struct. Location accessors write through
 * to an owner: an array, an owner accessor or an inner accessor, so that changes to struct copies
 * reach their storage. The pointer and enum accessors keep their raw value beside an inner
 * accessor and send most numeric conversions to that inner accessor. BoxedValue wraps another
 * value and puts a full memory fence after each read and before each write.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

public partial class Accessors {
    private sealed partial class HandleValue : Accessors.AccessorBase {
        /// <summary>
        /// Builds a shallow copy of the boxed struct so that the new HandleValue does not share a
        /// box with this one; fields of reference type still point to the same objects, and a null
        /// instance yields HandleValue(null).
        /// </summary>
        public override Accessors.ValueBase Resolve()
        {
            object copy = null;
            if (instance != null)
            {
                Type type = instance.GetType();
                FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // Activator.CreateInstance on a value type returns a zeroed box, and the loop
                // below overwrites every field in it.
                copy = Activator.CreateInstance(type);
                for (int i = 0; i < fields.Length; i++)
                {
                    FieldInfo field = fields[i];
                    // FieldInfo.SetValue on a boxed struct writes into that box itself, which is
                    // why the copy is kept as object and not unboxed.
                    field.SetValue(copy, field.GetValue(instance));
                }
            }
            return new Accessors.HandleValue(copy);
        }

        public HandleValue(object value)
        {
            // Only null or a boxed value type is accepted; a class instance throws
            // ArgumentException, so the field copy in Resolve always targets a struct.
            if (value != null && !(value is ValueType))
            {
                throw new ArgumentException();
            }
            instance = value;
        }
    }

    /// <summary>
    /// Wraps an Array reference; Resolve passes the same array on without copying it, so element
    /// writes made through either accessor are seen by both.
    /// </summary>
    private sealed class ArgumentArray : Accessors.AccessorBase {
        private Array array;

        public override bool ToBoolean()
        {
            return array != null;
        }

        public override Accessors.ValueBase Resolve()
        {
            return new Accessors.ArgumentArray(array);
        }

        public override object GetValue()
        {
            return array;
        }

        public override void SetValue(object value)
        {
            // The cast allows null but throws InvalidCastException for any non-array object.
            array = (Array)value;
        }

        public ArgumentArray(Array value)
        {
            array = value;
        }
    }

    /// <summary>
    /// Base class for accessors that refer to a location and do not own a value; IsNull reports
    /// true for every instance unless a subclass overrides it.
    /// </summary>
    private abstract class ValueAccessorBase : Accessors.AccessorBase {
        public override bool IsNull()
        {
            return true;
        }
    }

    /// <summary>
    /// Forwards field writes, value reads and writes and type queries to inner; Resolve wraps the
    /// same inner accessor, so both copies still write to one target.
    /// </summary>
    private sealed class DelegatingAccessor : Accessors.ValueAccessorBase {
        private Accessors.ValueBase inner;

        public override void SetField(FieldInfo field, object value)
        {
            inner.SetField(field, value);
        }

        public override void SetValue(object value)
        {
            inner.SetValue(value);
        }

        public override Type GetRuntimeType()
        {
            return inner.GetRuntimeType();
        }

        public override bool ToBoolean()
        {
            return inner != null;
        }

        public override object GetValue()
        {
            return inner.GetValue();
        }

        public override Accessors.ValueBase Resolve()
        {
            return new Accessors.DelegatingAccessor(inner);
        }

        public DelegatingAccessor(Accessors.ValueBase value)
        {
            inner = value;
        }
    }

    /// <summary>
    /// AsEmpty returns this instance, and Resolve throws, so a BoxedValue is never copied into a
    /// separate accessor.
    /// </summary>
    private sealed class BoxedValue : Accessors.AccessorBase {
        private Accessors.ValueBase inner;

        public override Accessors.AccessorBase AsEmpty()
        {
            return this;
        }

        public override int ToInt32()
        {
            int result = inner.ToInt32();
            // The full fence after the read stops later memory accesses by this thread from moving
            // ahead of it, giving each read acquire-like ordering; every other getter here follows
            // the same pattern.
            Thread.MemoryBarrier();
            return result;
        }

        public override uint ToUInt32()
        {
            uint result = inner.ToUInt32();
            Thread.MemoryBarrier();
            return result;
        }

        public override sbyte ToSByte()
        {
            sbyte result = inner.ToSByte();
            Thread.MemoryBarrier();
            return result;
        }

        public override byte ToByte()
        {
            byte result = inner.ToByte();
            Thread.MemoryBarrier();
            return result;
        }

        public override float ToSingle()
        {
            float result = inner.ToSingle();
            Thread.MemoryBarrier();
            return result;
        }

        /// <summary>
        /// IsNull, GetTypeCode and GetRuntimeType are forwarded without a fence.
        /// </summary>
        public override bool IsNull()
        {
            return inner.IsNull();
        }

        public override object GetValue()
        {
            object result = inner.GetValue();
            Thread.MemoryBarrier();
            return result;
        }

        public override TypeCode GetTypeCode()
        {
            return inner.GetTypeCode();
        }

        public override double ToDouble()
        {
            double result = inner.ToDouble();
            Thread.MemoryBarrier();
            return result;
        }

        public override Type GetRuntimeType()
        {
            return inner.GetRuntimeType();
        }

        public override long ToInt64()
        {
            long result = inner.ToInt64();
            Thread.MemoryBarrier();
            return result;
        }

        public override Accessors.ValueBase Resolve()
        {
            throw new InvalidOperationException();
        }

        public override void SetValue(object value)
        {
            // The fence runs before the write so that earlier accesses finish first, the
            // write-side partner of the fences after reads.
            Thread.MemoryBarrier();
            inner.SetValue(value);
        }

        public override void SetField(FieldInfo field, object value)
        {
            Thread.MemoryBarrier();
            inner.SetField(field, value);
        }

        public override short ToInt16()
        {
            short result = inner.ToInt16();
            Thread.MemoryBarrier();
            return result;
        }

        public override bool ToBoolean()
        {
            bool result = inner.ToBoolean();
            Thread.MemoryBarrier();
            return result;
        }

        public override ushort ToUInt16()
        {
            ushort result = inner.ToUInt16();
            Thread.MemoryBarrier();
            return result;
        }

        public override ulong ToUInt64()
        {
            ulong result = inner.ToUInt64();
            Thread.MemoryBarrier();
            return result;
        }
    }

    private sealed partial class PairAccessor : Accessors.ValueAccessorBase {
        /// <summary>
        /// second is the side that is read from, and first receives a copy of each value written.
        /// </summary>
        private Accessors.ValueBase first;
        private Accessors.ValueBase second;

        public override Accessors.ValueBase Resolve()
        {
            // Passes the two parts in the order second, first.
            return new Accessors.PairAccessor(second, first);
        }

        public override object GetValue()
        {
            return second.GetValue();
        }

        public override Type GetRuntimeType()
        {
            return second.GetRuntimeType();
        }

        public override bool ToBoolean()
        {
            return second != null;
        }

        /// <summary>
        /// Writes second first and then copies back whatever second now holds. Any conversion made
        /// by second therefore reaches first too: an ArrayElementAccessor over int[] given 5L
        /// stores int 5, and first receives int 5.
        /// </summary>
        public override void SetValue(object value)
        {
            second.SetValue(value);
            first.SetValue(second.GetValue());
        }
    }

    /// <summary>
    /// Refers to one field of the value behind an owner accessor; writes go through owner.SetField,
    /// so an owner that holds a struct copy can store it back.
    /// </summary>
    private sealed class FieldAccessor : Accessors.ValueAccessorBase {
        private Accessors.ValueBase accessor;
        private FieldInfo field;

        public override void SetValue(object value)
        {
            accessor.SetField(field, value);
        }

        public override Accessors.ValueBase Resolve()
        {
            return new Accessors.FieldAccessor(field, accessor);
        }

        public override object GetValue()
        {
            object target;
            // When the owner holds a pointer and the field belongs to a struct, the struct is
            // marshalled from native memory at the owner's address, so each read sees that memory
            // as it is at the time of the call.
            if (accessor.GetRuntimeType().IsPointer && field.DeclaringType.IsValueType)
            {
                target = Marshal.PtrToStructure(accessor.GetNativeInt(), field.DeclaringType);
            }
            else
            {
                target = accessor.GetValue();
            }
            return field.GetValue(target);
        }

        public override Type GetRuntimeType()
        {
            // Reports the field's declared type, not the runtime type of the value it holds.
            return field.FieldType;
        }

        public FieldAccessor(FieldInfo fieldInfo, Accessors.ValueBase owner)
        {
            field = fieldInfo;
            accessor = owner;
        }
    }

    private sealed partial class ArrayElementAccessor : Accessors.ValueAccessorBase {
        private int index;
        private Array array;

        public override Type GetRuntimeType()
        {
            // Reports the array's element type, not the type of the stored object.
            return array.GetType().GetElementType();
        }

        public override void SetField(FieldInfo field, object value)
        {
            // A struct element comes back as a boxed copy, so the field write only changes that
            // copy and must be stored back. A class element is changed in place and needs no
            // write-back.
            object target = GetValue();
            field.SetValue(target, value);
            if (target is ValueType)
            {
                SetValue(target);
            }
        }

        public override object GetValue()
        {
            return array.GetValue(index);
        }

        public override Accessors.ValueBase Resolve()
        {
            return new Accessors.ArrayElementAccessor(array, index);
        }

        public override void SetValue(object value)
        {
            // Array.SetValue performs only widening primitive conversions, so integral and char
            // values are first converted to the exact element type. For example, boxed int 7
            // written to a byte[] becomes (byte)7, while 300 makes Convert.ToByte throw
            // OverflowException. Element types not listed here, such as Boolean, Single, Double or
            // structs, get the value unchanged.
            switch (Type.GetTypeCode(array.GetType().GetElementType()))
            {
            case TypeCode.Char:
                value = Convert.ToChar(value);
                break;
            case TypeCode.SByte:
                value = Convert.ToSByte(value);
                break;
            case TypeCode.Byte:
                value = Convert.ToByte(value);
                break;
            case TypeCode.Int16:
                value = Convert.ToInt16(value);
                break;
            case TypeCode.UInt16:
                value = Convert.ToUInt16(value);
                break;
            case TypeCode.Int32:
                value = Convert.ToInt32(value);
                break;
            case TypeCode.UInt32:
                value = Convert.ToUInt32(value);
                break;
            case TypeCode.Int64:
                value = Convert.ToInt64(value);
                break;
            case TypeCode.UInt64:
                value = Convert.ToUInt64(value);
                break;
            }
            array.SetValue(value, index);
        }
    }

    private sealed partial class MethodBaseAccessor : Accessors.AccessorBase {
        private MethodBase method;

        public override bool ToBoolean()
        {
            return method != null;
        }

        public override void SetValue(object value)
        {
            method = (MethodBase)value;
        }

        public override object GetValue()
        {
            return method;
        }

        public override Accessors.ValueBase Resolve()
        {
            return new Accessors.MethodBaseAccessor(method);
        }

        /// <summary>
        /// Returns the function pointer from the method's runtime handle, which is the entry
        /// address of its native code.
        /// </summary>
        public override nint GetNativeInt()
        {
            RuntimeMethodHandle handle = method.MethodHandle;
            return handle.GetFunctionPointer();
        }
    }

    private sealed partial class IntPtrAccessor : Accessors.AccessorBase {
        private Accessors.ValueBase inner;
        private nint pointer;

        public override nint GetNativeInt()
        {
            return pointer;
        }

        private static Accessors.ValueBase FromNativeInt(nint value)
        {
            // Chooses the width from IntPtr.Size: a 32-bit process gets Int32Value and any other
            // gets Int64Value, so ToInt32 is called only when it cannot overflow.
            if (IntPtr.Size == 4)
            {
                return new Accessors.Int32Value(value.ToInt32());
            }
            return new Accessors.Int64Value(value.ToInt64());
        }

        public override ulong ToUInt64()
        {
            return inner.ToUInt64();
        }

        public override int ToInt32()
        {
            return inner.ToInt32();
        }

        public override double ToDouble()
        {
            return inner.ToDouble();
        }

        public override nuint GetNativeUInt()
        {
            return inner.GetNativeUInt();
        }

        public override object ConvertTo(Type type, bool flag)
        {
            return inner.ConvertTo(type, flag);
        }

        public override byte ToByte()
        {
            return inner.ToByte();
        }

        public override unsafe void* GetPointer()
        {
            return pointer.ToPointer();
        }

        public override short ToInt16()
        {
            return inner.ToInt16();
        }

        public override sbyte ToSByte()
        {
            return inner.ToSByte();
        }

        public override float ToSingle()
        {
            return inner.ToSingle();
        }

        public override object GetValue()
        {
            return pointer;
        }

        public override ushort ToUInt16()
        {
            return inner.ToUInt16();
        }

        public override TypeCode GetTypeCode()
        {
            return inner.GetTypeCode();
        }

        public override Accessors.ValueBase Resolve()
        {
            return new Accessors.IntPtrAccessor(pointer);
        }

        public override uint ToUInt32()
        {
            return inner.ToUInt32();
        }

        public override long ToInt64()
        {
            return inner.ToInt64();
        }

        public override void SetValue(object value)
        {
            // The unboxing cast needs a boxed IntPtr exactly; a boxed int or long throws
            // InvalidCastException.
            pointer = (nint)value;
            inner = FromNativeInt(pointer);
        }
    }

    private sealed partial class UIntPtrAccessor : Accessors.AccessorBase {
        /// <summary>
        /// Unsigned counterpart of IntPtrAccessor. GetNativeUInt and GetPointer return the raw
        /// pointer, while GetNativeInt and the numeric conversions go through inner.
        /// </summary>
        private Accessors.ValueBase inner;
        private nuint pointer;

        public override ushort ToUInt16()
        {
            return inner.ToUInt16();
        }

        public override nuint GetNativeUInt()
        {
            return pointer;
        }

        public override void SetValue(object value)
        {
            // The unboxing cast needs a boxed UIntPtr exactly; any other boxed type throws
            // InvalidCastException.
            pointer = (nuint)value;
            inner = FromNativeUInt(pointer);
        }

        public override TypeCode GetTypeCode()
        {
            return inner.GetTypeCode();
        }

        public override ulong ToUInt64()
        {
            return inner.ToUInt64();
        }

        public override float ToSingle()
        {
            return inner.ToSingle();
        }

        public override byte ToByte()
        {
            return inner.ToByte();
        }

        public override object ConvertTo(Type type, bool flag)
        {
            return inner.ConvertTo(type, flag);
        }

        public override long ToInt64()
        {
            return inner.ToInt64();
        }

        /// <summary>
        /// Reinterprets the unsigned bits as a signed value of the same width, in the default
        /// unchecked context. On 64-bit, 0xFFFFFFFFFFFFFFFF becomes Int64Value(-1); on 32-bit,
        /// 0x80000000 becomes Int32Value(int.MinValue). Signed conversions from inner can therefore
        /// be negative for large addresses.
        /// </summary>
        private static Accessors.ValueBase FromNativeUInt(nuint value)
        {
            if (IntPtr.Size == 4)
            {
                return new Accessors.Int32Value((int)value.ToUInt32());
            }
            return new Accessors.Int64Value((long)value.ToUInt64());
        }

        public override short ToInt16()
        {
            return inner.ToInt16();
        }

        public override unsafe void* GetPointer()
        {
            return pointer.ToPointer();
        }

        public override nint GetNativeInt()
        {
            return inner.GetNativeInt();
        }

        public override int ToInt32()
        {
            return inner.ToInt32();
        }

        public override sbyte ToSByte()
        {
            return inner.ToSByte();
        }

        public override uint ToUInt32()
        {
            return inner.ToUInt32();
        }

        public override object GetValue()
        {
            return pointer;
        }

        public override Accessors.ValueBase Resolve()
        {
            return new Accessors.UIntPtrAccessor(pointer);
        }

        public override double ToDouble()
        {
            return inner.ToDouble();
        }
    }

    private sealed partial class EnumAccessor : Accessors.AccessorBase {
        private Accessors.ValueBase inner;
        private Enum enumValue;

        public override void SetValue(object value)
        {
            // Null is rejected with ArgumentException before the cast; a non-enum object still
            // fails at the cast with InvalidCastException.
            if (value == null)
            {
                throw new ArgumentException();
            }
            enumValue = (Enum)value;
            inner = CreateAccessor(enumValue);
        }

        public override TypeCode GetTypeCode()
        {
            return inner.GetTypeCode();
        }

        public override int ToInt32()
        {
            return inner.ToInt32();
        }

        public override uint ToUInt32()
        {
            return inner.ToUInt32();
        }
    }
}
