public partial class ILStackValues
{
    private sealed partial class ArrayElementAccessor : ILStackValues.BaseHolder
    {
        /// <summary>
        /// Array.SetValue widens primitives but rejects narrowing. A value that arrives in a wider
        /// integer form is therefore first converted to the array's exact integral or char element
        /// type. System.Convert checks the range, so storing an int 300 into a byte[] throws
        /// OverflowException instead of wrapping. Float, double, bool, decimal and reference
        /// element types fall through the switch and reach Array.SetValue unchanged.
        /// </summary>
        public override void SetValue(object value)
        {
            System.Type elementType = array.GetType().GetElementType();
            switch (System.Type.GetTypeCode(elementType))
            {
                case System.TypeCode.Char:
                    value = System.Convert.ToChar(value);
                    break;
                case System.TypeCode.SByte:
                    value = System.Convert.ToSByte(value);
                    break;
                case System.TypeCode.Byte:
                    value = System.Convert.ToByte(value);
                    break;
                case System.TypeCode.Int16:
                    value = System.Convert.ToInt16(value);
                    break;
                case System.TypeCode.UInt16:
                    value = System.Convert.ToUInt16(value);
                    break;
                case System.TypeCode.Int32:
                    value = System.Convert.ToInt32(value);
                    break;
                case System.TypeCode.UInt32:
                    value = System.Convert.ToUInt32(value);
                    break;
                case System.TypeCode.Int64:
                    value = System.Convert.ToInt64(value);
                    break;
                case System.TypeCode.UInt64:
                    value = System.Convert.ToUInt64(value);
                    break;
            }
            array.SetValue(value, index);
        }
    }

    private sealed partial class MethodReference : ILStackValues.NumericValue
    {
        /// <summary>
        /// Set only through SetValue and null until then; every other member reads it.
        /// </summary>
        private System.Reflection.MethodBase method;

        public override void SetValue(object value)
        {
            // An argument that is not a MethodBase throws InvalidCastException. Null is accepted
            // and leaves AsBoolean false.
            method = (System.Reflection.MethodBase)value;
        }

        /// <summary>
        /// Returns the runtime entry point of the held method via its RuntimeMethodHandle. A stored
        /// method is required, since reading MethodHandle on null throws NullReferenceException.
        /// </summary>
        public override nint AsNativeInt()
        {
            System.RuntimeMethodHandle methodHandle = method.MethodHandle;
            return methodHandle.GetFunctionPointer();
        }

        /// <summary>
        /// Reports the MethodBase type itself, not the type that declares the held method.
        /// </summary>
        public override System.Type AsType()
        {
            return typeof(System.Reflection.MethodBase);
        }

        /// <summary>
        /// Builds another MethodReference around the same MethodBase, so both holders refer to one
        /// method.
        /// </summary>
        public override ILStackValues.ConvertibleValue Dereference()
        {
            return new ILStackValues.MethodReference(method);
        }

        public override object GetValue()
        {
            return method;
        }

        /// <summary>
        /// True once a non-null method has been stored.
        /// </summary>
        public override bool AsBoolean()
        {
            return method != null;
        }
    }

    private sealed partial class IntPtrAccessor : ILStackValues.NumericValue
    {
        /// <summary>
        /// Integer holder built from pointer by SetValue. Every numeric conversion forwards to it,
        /// so calling one before SetValue finds it null.
        /// </summary>
        private ILStackValues.ConvertibleValue inner;

        /// <summary>
        /// Raw address. AsNativeInt, GetValue and AsPointer return it directly rather than going
        /// through inner.
        /// </summary>
        private nint pointer;

        public override nint AsNativeInt()
        {
            return pointer;
        }

        public override byte AsByte()
        {
            return inner.AsByte();
        }

        public override object GetValue()
        {
            return pointer;
        }

        public override uint AsUInt32()
        {
            return inner.AsUInt32();
        }

        public override ushort AsUInt16()
        {
            return inner.AsUInt16();
        }

        /// <summary>
        /// A new accessor around the same address; nothing is read from memory at it.
        /// </summary>
        public override ILStackValues.ConvertibleValue Dereference()
        {
            return new ILStackValues.IntPtrAccessor(pointer);
        }

        public override nuint AsUIntPtr()
        {
            return inner.AsUIntPtr();
        }

        public override int AsInt32()
        {
            return inner.AsInt32();
        }

        public override object ReadAs(System.Type targetType, bool isUnsigned)
        {
            return inner.ReadAs(targetType, isUnsigned);
        }

        /// <summary>
        /// Picks the holder width from process bitness: a 32-bit process gets an IntValue, a 64-bit
        /// one an Int64Constant. ToInt32 is only reached when IntPtr.Size is 4, so the address
        /// always fits. Example: address 4096 in a 64-bit process becomes Int64Constant(4096).
        /// </summary>
        private static ILStackValues.ConvertibleValue FromIntPtr(nint address)
        {
            if (System.IntPtr.Size == 4)
            {
                return new ILStackValues.IntValue(address.ToInt32());
            }
            return new ILStackValues.Int64Constant(address.ToInt64());
        }

        public override unsafe void* AsPointer()
        {
            return pointer.ToPointer();
        }

        public override long AsInt64()
        {
            return inner.AsInt64();
        }

        public override sbyte AsSByte()
        {
            return inner.AsSByte();
        }

        /// <summary>
        /// The reported type is nint, whatever the width of inner.
        /// </summary>
        public override System.Type AsType()
        {
            return typeof(nint);
        }

        public override double AsDouble()
        {
            return inner.AsDouble();
        }

        public override ulong AsUInt64()
        {
            return inner.AsUInt64();
        }

        public override void SetValue(object value)
        {
            // Unboxing needs a boxed nint exactly; a boxed int or long throws
            // InvalidCastException. pointer and inner are refreshed together here, so the two
            // views stay in step.
            pointer = (nint)value;
            inner = FromIntPtr(pointer);
        }

        public override short AsInt16()
        {
            return inner.AsInt16();
        }

        public override float AsSingle()
        {
            return inner.AsSingle();
        }

        /// <summary>
        /// The code comes from inner, so it is that of the 32- or 64-bit integer holder rather than
        /// IntPtr's.
        /// </summary>
        public override System.TypeCode GetTypeCode()
        {
            return inner.GetTypeCode();
        }
    }

    private sealed partial class UIntPtrAccessor : ILStackValues.NumericValue
    {
        /// <summary>
        /// Signed integer holder rebuilt from pointer in SetValue. Every conversion except
        /// AsUIntPtr, AsPointer and GetValue goes through it.
        /// </summary>
        private ILStackValues.ConvertibleValue inner;

        /// <summary>
        /// Unsigned raw address, returned unchanged by GetValue, AsUIntPtr and AsPointer.
        /// </summary>
        private nuint pointer;

        public override float AsSingle()
        {
            return inner.AsSingle();
        }

        public override ulong AsUInt64()
        {
            return inner.AsUInt64();
        }

        public override int AsInt32()
        {
            return inner.AsInt32();
        }

        public override byte AsByte()
        {
            return inner.AsByte();
        }

        public override long AsInt64()
        {
            return inner.AsInt64();
        }

        public override object GetValue()
        {
            return pointer;
        }

        public override object ReadAs(System.Type targetType, bool isUnsigned)
        {
            return inner.ReadAs(targetType, isUnsigned);
        }

        public override ILStackValues.ConvertibleValue Dereference()
        {
            return new ILStackValues.UIntPtrAccessor(pointer);
        }

        public override sbyte AsSByte()
        {
            return inner.AsSByte();
        }

        public override short AsInt16()
        {
            return inner.AsInt16();
        }

        public override uint AsUInt32()
        {
            return inner.AsUInt32();
        }

        public override System.TypeCode GetTypeCode()
        {
            return inner.GetTypeCode();
        }

        public override unsafe void* AsPointer()
        {
            return pointer.ToPointer();
        }

        /// <summary>
        /// Unlike IntPtrAccessor, the signed native view comes from inner, so it is the address's
        /// bits read as a signed value.
        /// </summary>
        public override nint AsNativeInt()
        {
            return inner.AsNativeInt();
        }

        /// <summary>
        /// Reinterprets the unsigned address as a signed value at native width, keeping the bit
        /// pattern when unchecked. In a 32-bit process 4294967295 becomes IntValue(-1). In a 64-bit
        /// process 18446744073709551615 becomes Int64Constant(-1).
        /// </summary>
        private static ILStackValues.ConvertibleValue FromUIntPtr(nuint address)
        {
            if (System.IntPtr.Size == 4)
            {
                uint value = address.ToUInt32();
                return new ILStackValues.IntValue((int)value);
            }
            ulong longValue = address.ToUInt64();
            return new ILStackValues.Int64Constant((long)longValue);
        }

        public override nuint AsUIntPtr()
        {
            return pointer;
        }

        public override void SetValue(object value)
        {
            // Needs a boxed nuint exactly; any other boxed type throws InvalidCastException.
            // pointer and inner are set together.
            pointer = (nuint)value;
            inner = FromUIntPtr(pointer);
        }

        public override double AsDouble()
        {
            return inner.AsDouble();
        }

        public override ushort AsUInt16()
        {
            return inner.AsUInt16();
        }
    }

    private sealed partial class EnumAccessor : ILStackValues.NumericValue
    {
        /// <summary>
        /// Integer holder derived by FromEnum. The numeric conversions and AsValue all forward to
        /// it.
        /// </summary>
        private ILStackValues.ConvertibleValue inner;

        /// <summary>
        /// The boxed enum as given. GetValue, AsType and Dereference use it so the enum type is
        /// kept.
        /// </summary>
        private System.Enum enumValue;

        public override short AsInt16()
        {
            return inner.AsInt16();
        }

        /// <summary>
        /// Chooses the width by process bitness and goes through this class's own AsInt32 or
        /// AsInt64, so the number comes from inner. In a 32-bit process the int widens to long and
        /// always fits an IntPtr.
        /// </summary>
        public override nint AsNativeInt()
        {
            long value;
            if (System.IntPtr.Size == 4)
            {
                value = AsInt32();
            }
            else
            {
                value = AsInt64();
            }
            return new System.IntPtr(value);
        }

        /// <summary>
        /// Unsigned form of the same pattern. A 32-bit process takes AsUInt32, zero-extended to
        /// ulong; a 64-bit one takes AsUInt64. UIntPtr's ulong constructor then wraps it.
        /// </summary>
        public override nuint AsUIntPtr()
        {
            ulong value;
            if (System.IntPtr.Size != 4)
            {
                value = AsUInt64();
            }
            else
            {
                value = AsUInt32();
            }
            return new System.UIntPtr(value);
        }

        public override sbyte AsSByte()
        {
            return inner.AsSByte();
        }

        public override long AsInt64()
        {
            return inner.AsInt64();
        }

        public override object ReadAs(System.Type targetType, bool isUnsigned)
        {
            return inner.ReadAs(targetType, isUnsigned);
        }

        public override void SetValue(object value)
        {
            // A null value is rejected before the cast, so enumValue and inner are always set together.
            if (value == null)
            {
                throw new System.ArgumentException();
            }
            // A boxed value that is not an enum throws InvalidCastException here.
            enumValue = (System.Enum)value;
            inner = FromEnum(enumValue);
        }

        public override float AsSingle()
        {
            return inner.AsSingle();
        }

        public override System.TypeCode GetTypeCode()
        {
            return inner.GetTypeCode();
        }

        public override ushort AsUInt16()
        {
            return inner.AsUInt16();
        }

        public override byte AsByte()
        {
            return inner.AsByte();
        }

        public override object GetValue()
        {
            return enumValue;
        }

        public override uint AsUInt32()
        {
            return inner.AsUInt32();
        }

        /// <summary>
        /// Reports the concrete enum type, not its underlying integer type.
        /// </summary>
        public override System.Type AsType()
        {
            return enumValue.GetType();
        }

        /// <summary>
        /// The result is built from the integer holder, not from enumValue, so the enum type does
        /// not carry into it.
        /// </summary>
        public override ILStackValues.ConvertibleValue AsValue()
        {
            return inner.AsValue();
        }

        public override int AsInt32()
        {
            return inner.AsInt32();
        }

        public override double AsDouble()
        {
            return inner.AsDouble();
        }

        /// <summary>
        /// Enum.GetTypeCode reports the underlying integer type. Unsigned types up to 32 bits keep
        /// their bits in an int when unchecked: a UInt32 enum holding 4294967295 gives
        /// IntValue(-1). UInt64 likewise becomes a long with the same bits. Any other type code
        /// throws InvalidOperationException.
        /// </summary>
        private static ILStackValues.ConvertibleValue FromEnum(System.Enum value)
        {
            switch (value.GetTypeCode())
            {
                case System.TypeCode.Byte:
                case System.TypeCode.UInt16:
                case System.TypeCode.UInt32:
                    return new ILStackValues.IntValue((int)System.Convert.ToUInt32(value));
                case System.TypeCode.SByte:
                case System.TypeCode.Int16:
                case System.TypeCode.Int32:
                    return new ILStackValues.IntValue(System.Convert.ToInt32(value));
                case System.TypeCode.UInt64:
                    return new ILStackValues.Int64Constant((long)System.Convert.ToUInt64(value));
                case System.TypeCode.Int64:
                    return new ILStackValues.Int64Constant(System.Convert.ToInt64(value));
                default:
                    throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// Wraps the same enum value in a fresh accessor; no memory is involved.
        /// </summary>
        public override ILStackValues.ConvertibleValue Dereference()
        {
            return new ILStackValues.EnumAccessor(enumValue);
        }

        public override ulong AsUInt64()
        {
            return inner.AsUInt64();
        }
    }

    private sealed partial class PointerAccessor : ILStackValues.BaseHolder
    {
        /// <summary>
        /// Declared type of the pointed-to data. Only GetValue, SetValue and Dereference consult
        /// it; each As* reader ignores it and reads its own fixed width.
        /// </summary>
        private System.Type ElementType;

        /// <summary>
        /// Unmanaged address that every Marshal read and write here goes to. Nothing in this class
        /// checks it for zero or alignment.
        /// </summary>
        private nint Pointer;

        /// <summary>
        /// Reads four bytes and reinterprets them as unsigned, so the stored bytes of -1 give
        /// 4294967295.
        /// </summary>
        public override uint AsUInt32()
        {
            return (uint)System.Runtime.InteropServices.Marshal.ReadInt32(Pointer);
        }

        public override byte AsByte()
        {
            return System.Runtime.InteropServices.Marshal.ReadByte(Pointer);
        }

        public override short AsInt16()
        {
            return System.Runtime.InteropServices.Marshal.ReadInt16(Pointer);
        }

        public override ulong AsUInt64()
        {
            return (ulong)System.Runtime.InteropServices.Marshal.ReadInt64(Pointer);
        }

        public override long AsInt64()
        {
            return System.Runtime.InteropServices.Marshal.ReadInt64(Pointer);
        }

        /// <summary>
        /// Reads one byte and reinterprets it as signed, so a stored 0xFF gives -1.
        /// </summary>
        public override sbyte AsSByte()
        {
            byte value = System.Runtime.InteropServices.Marshal.ReadByte(Pointer);
            return (sbyte)value;
        }

        public override ushort AsUInt16()
        {
            short value = System.Runtime.InteropServices.Marshal.ReadInt16(Pointer);
            return (ushort)value;
        }

        /// <summary>
        /// Reads two bytes as one UTF-16 code unit.
        /// </summary>
        public override char AsChar()
        {
            short value = System.Runtime.InteropServices.Marshal.ReadInt16(Pointer);
            return (char)value;
        }

        /// <summary>
        /// Empty is returned whatever ElementType is.
        /// </summary>
        public override System.TypeCode GetTypeCode()
        {
            return System.TypeCode.Empty;
        }

        /// <summary>
        /// A new accessor over the same address and element type. It does not follow the pointer a
        /// further level.
        /// </summary>
        public override ILStackValues.ConvertibleValue Dereference()
        {
            return new ILStackValues.PointerAccessor(Pointer, ElementType);
        }

        /// <summary>
        /// Reads native width. In a 32-bit process the uint cast zero-extends the four bytes, so a
        /// stored -1 becomes 4294967295 rather than all-ones in 64 bits.
        /// </summary>
        public override nuint AsUIntPtr()
        {
            long value;
            if (System.IntPtr.Size == 4)
            {
                int intValue = System.Runtime.InteropServices.Marshal.ReadInt32(Pointer);
                value = (uint)intValue;
            }
            else
            {
                value = System.Runtime.InteropServices.Marshal.ReadInt64(Pointer);
            }
            return new System.UIntPtr((ulong)value);
        }

        /// <summary>
        /// Signed counterpart of AsUIntPtr. The 32-bit read is sign-extended into the long, so the
        /// IntPtr constructor always accepts it.
        /// </summary>
        public override nint AsNativeInt()
        {
            long value;
            if (System.IntPtr.Size != 4)
            {
                value = System.Runtime.InteropServices.Marshal.ReadInt64(Pointer);
            }
            else
            {
                value = System.Runtime.InteropServices.Marshal.ReadInt32(Pointer);
            }
            return new System.IntPtr(value);
        }

        /// <summary>
        /// The four bytes round-trip through a byte array in machine byte order on both sides, so
        /// the float receives the stored bits unchanged.
        /// </summary>
        public override float AsSingle()
        {
            int value = System.Runtime.InteropServices.Marshal.ReadInt32(Pointer);
            byte[] bytes = System.BitConverter.GetBytes(value);
            return System.BitConverter.ToSingle(bytes, 0);
        }

        /// <summary>
        /// Only value-type element types are read. PtrToStructure marshals the bytes at Pointer
        /// into a new boxed instance of ElementType. A reference element type throws
        /// InvalidOperationException before any read.
        /// </summary>
        public override object GetValue()
        {
            if (!ElementType.IsValueType)
            {
                throw new System.InvalidOperationException();
            }
            return System.Runtime.InteropServices.Marshal.PtrToStructure(Pointer, ElementType);
        }

        public override void SetValue(object value)
        {
            if (value == null)
            {
                throw new System.ArgumentException();
            }
            // A numeric or char target, enums included, is written at the width of the stored
            // type. Any other value-type target takes the whole struct via StructureToPtr;
            // fDeleteOld is false, so nothing already at the address is released before it is
            // overwritten.
            System.TypeCode code = System.Type.GetTypeCode(ElementType);
            // TypeCode orders Char, SByte, Byte, Int16, UInt16, Int32, UInt32, Int64, UInt64,
            // Single and Double contiguously. This range therefore covers char and every primitive
            // numeric type but leaves out Boolean and Decimal. An enum element type reports its
            // underlying code and so counts as typed.
            bool typed = code >= System.TypeCode.Char && code <= System.TypeCode.Double;
            if (ElementType.IsValueType && !typed)
            {
                System.Runtime.InteropServices.Marshal.StructureToPtr(value, Pointer, false);
                return;
            }
            // For a typed target, the stored type picks the width. For a reference element type,
            // the runtime type of value picks it instead: ElementType object with a boxed int 5
            // writes four bytes. Convert checks the range, so an Int16 target given 70000 throws
            // OverflowException.
            switch (typed ? code : System.Type.GetTypeCode(value.GetType()))
            {
                case System.TypeCode.Char:
                    System.Runtime.InteropServices.Marshal.WriteInt16(Pointer, System.Convert.ToChar(value));
                    return;
                case System.TypeCode.SByte:
                    System.Runtime.InteropServices.Marshal.WriteByte(Pointer, (byte)System.Convert.ToSByte(value));
                    return;
                case System.TypeCode.Byte:
                    System.Runtime.InteropServices.Marshal.WriteByte(Pointer, System.Convert.ToByte(value));
                    return;
                case System.TypeCode.Int16:
                    System.Runtime.InteropServices.Marshal.WriteInt16(Pointer, System.Convert.ToInt16(value));
                    return;
                case System.TypeCode.UInt16:
                    // The unsigned value is cast to short with its bits kept, so 65535 is written
                    // as the 16 bits of -1.
                    System.Runtime.InteropServices.Marshal.WriteInt16(Pointer, (short)System.Convert.ToUInt16(value));
                    return;
                case System.TypeCode.Int32:
                    System.Runtime.InteropServices.Marshal.WriteInt32(Pointer, System.Convert.ToInt32(value));
                    return;
                case System.TypeCode.UInt32:
                    System.Runtime.InteropServices.Marshal.WriteInt32(Pointer, (int)System.Convert.ToUInt32(value));
                    return;
                case System.TypeCode.Int64:
                    System.Runtime.InteropServices.Marshal.WriteInt64(Pointer, System.Convert.ToInt64(value));
                    return;
                case System.TypeCode.UInt64:
                    System.Runtime.InteropServices.Marshal.WriteInt64(Pointer, (long)System.Convert.ToUInt64(value));
                    return;
                case System.TypeCode.Single:
                {
                    // Float bits pass through a byte array, so WriteInt32 stores them unchanged.
                    byte[] bytes = System.BitConverter.GetBytes(System.Convert.ToSingle(value));
                    System.Runtime.InteropServices.Marshal.WriteInt32(Pointer, System.BitConverter.ToInt32(bytes, 0));
                    return;
                }
                case System.TypeCode.Double:
                {
                    byte[] bytes = System.BitConverter.GetBytes(System.Convert.ToDouble(value));
                    System.Runtime.InteropServices.Marshal.WriteInt64(Pointer, System.BitConverter.ToInt64(bytes, 0));
                    return;
                }
                default:
                    // Reached for a reference-type target whose value is not char or numeric, such
                    // as bool, decimal or string.
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// Reads four bytes as a signed int; ElementType plays no part in the sign or width.
        /// </summary>
        public override int AsInt32()
        {
            return System.Runtime.InteropServices.Marshal.ReadInt32(Pointer);
        }
    }
}
