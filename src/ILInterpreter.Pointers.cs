/*
 * Wraps storage locations and special values so that IL evaluation can read, write and convert
 * them through the interpreter's ConvertibleValue members. Array elements go through
 * Array.GetValue and SetValue at a fixed index. Raw memory goes through Marshal reads and writes
 * at a fixed address. IntPtr, UIntPtr and enum values hand most numeric conversions to an inner
 * IntValue or Int64Constant, which is rebuilt whenever the value is set. Dereference on each type
 * shown returns a new accessor over the same slot, address or value.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

public partial class ILInterpreter
{
	private sealed partial class ArrayElementAccessor : BaseHolder
	{
		public override void SetField(FieldInfo field, object value)
		{
			// For a value-type element GetValue returns a boxed copy, so FieldInfo.SetValue
			// changes only that copy and it has to be written back into the slot. Reference-type
			// elements are changed in place and need no write-back.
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

		public override void SetValue(object value)
		{
			// Array.SetValue widens but will not narrow, so integer and char values are converted
			// to the exact element type first. For example, int 300 stored into a byte[] makes
			// Convert.ToByte throw OverflowException. Element types not listed here, such as
			// float, double, bool or references, pass through unchanged.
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

		public override ConvertibleValue Dereference()
		{
			// The new accessor shares the same array and index, so writes through it reach the
			// same slot.
			return new ArrayElementAccessor(array, index);
		}

		public override Type AsType()
		{
			return array.GetType().GetElementType();
		}
	}

	private sealed partial class MethodReference : NumericValue
	{
		private MethodBase method;

		public override bool AsBoolean()
		{
			// True whenever a method is held, so a stored reference tests like a non-null function
			// pointer.
			return method != null;
		}

		public override void SetValue(object value)
		{
			method = (MethodBase)value;
		}

		public override ConvertibleValue Dereference()
		{
			return new MethodReference(method);
		}

		public override object GetValue()
		{
			return method;
		}

		public override nint AsNativeInt()
		{
			// Takes the entry address from the runtime method handle, so a null method makes this
			// throw.
			return method.MethodHandle.GetFunctionPointer();
		}
	}

	private sealed class IntPtrAccessor : NumericValue
	{
		/// <summary>
		/// Holds the pointer as a 32- or 64-bit constant, and most conversions go through it. Both
		/// the constructor and SetValue rebuild it, so it stays in step with pointer.
		/// </summary>
		private ConvertibleValue inner;

		private IntPtr pointer;

		public override sbyte AsSByte()
		{
			return inner.AsSByte();
		}

		public override ulong AsUInt64()
		{
			return inner.AsUInt64();
		}

		public override nint AsNativeInt()
		{
			// Returns the stored pointer directly rather than going through inner.
			return pointer;
		}

		public override object GetValue()
		{
			return pointer;
		}

		public override int AsInt32()
		{
			return inner.AsInt32();
		}

		private static ConvertibleValue FromIntPtr(IntPtr value)
		{
			// The width follows IntPtr.Size, so ToInt32 never overflows in a 32-bit process and
			// ToInt64 is used otherwise.
			if (IntPtr.Size == 4)
			{
				return new IntValue(value.ToInt32());
			}
			return new Int64Constant(value.ToInt64());
		}

		public override Type AsType()
		{
			return typeof(IntPtr);
		}

		public override unsafe void* AsPointer()
		{
			return pointer.ToPointer();
		}

		public override TypeCode GetTypeCode()
		{
			// The type code is the inner constant's, not a pointer's.
			return inner.GetTypeCode();
		}

		public override byte AsByte()
		{
			return inner.AsByte();
		}

		public override ConvertibleValue Dereference()
		{
			return new IntPtrAccessor(pointer);
		}

		public override object ReadAs(Type type, bool isUnsigned)
		{
			return inner.ReadAs(type, isUnsigned);
		}

		public override uint AsUInt32()
		{
			return inner.AsUInt32();
		}

		public override double AsDouble()
		{
			return inner.AsDouble();
		}

		public override long AsInt64()
		{
			return inner.AsInt64();
		}

		public override ushort AsUInt16()
		{
			return inner.AsUInt16();
		}

		public override float AsSingle()
		{
			return inner.AsSingle();
		}

		public override void SetValue(object value)
		{
			pointer = (IntPtr)value;
			inner = FromIntPtr(pointer);
		}

		public override nuint AsUIntPtr()
		{
			return inner.AsUIntPtr();
		}

		public override short AsInt16()
		{
			return inner.AsInt16();
		}

		public IntPtrAccessor(IntPtr value)
		{
			pointer = value;
			inner = FromIntPtr(pointer);
		}
	}

	private sealed partial class UIntPtrAccessor : NumericValue
	{
		private ConvertibleValue inner;

		private UIntPtr pointer;

		public override double AsDouble()
		{
			return inner.AsDouble();
		}

		public override unsafe void* AsPointer()
		{
			return pointer.ToPointer();
		}

		public override int AsInt32()
		{
			return inner.AsInt32();
		}

		private static ConvertibleValue FromUIntPtr(UIntPtr value)
		{
			// The casts keep the bits as they are. In a 64-bit process a value above
			// Int64.MaxValue is stored as a negative long, and in a 32-bit process a value above
			// Int32.MaxValue is stored as a negative int.
			if (IntPtr.Size == 4)
			{
				return new IntValue((int)value.ToUInt32());
			}
			return new Int64Constant((long)value.ToUInt64());
		}

		public override uint AsUInt32()
		{
			return inner.AsUInt32();
		}

		public override short AsInt16()
		{
			return inner.AsInt16();
		}

		public override long AsInt64()
		{
			return inner.AsInt64();
		}

		public override ushort AsUInt16()
		{
			return inner.AsUInt16();
		}

		public override void SetValue(object value)
		{
			pointer = (UIntPtr)value;
			inner = FromUIntPtr(pointer);
		}

		public override byte AsByte()
		{
			return inner.AsByte();
		}

		public override sbyte AsSByte()
		{
			return inner.AsSByte();
		}

		public override object GetValue()
		{
			return pointer;
		}

		public override nint AsNativeInt()
		{
			// This goes through inner, so the signed form from FromUIntPtr applies here, while
			// AsUIntPtr returns the stored pointer unchanged.
			return inner.AsNativeInt();
		}

		public override nuint AsUIntPtr()
		{
			return pointer;
		}

		public override ulong AsUInt64()
		{
			return inner.AsUInt64();
		}

		public override object ReadAs(Type type, bool isUnsigned)
		{
			return inner.ReadAs(type, isUnsigned);
		}

		public override float AsSingle()
		{
			return inner.AsSingle();
		}

		public override TypeCode GetTypeCode()
		{
			return inner.GetTypeCode();
		}

		public override ConvertibleValue Dereference()
		{
			return new UIntPtrAccessor(pointer);
		}
	}

	private sealed partial class EnumAccessor : NumericValue
	{
		/// <summary>
		/// Holds the enum's underlying integer as a 32- or 64-bit constant, rebuilt in SetValue.
		/// </summary>
		private ConvertibleValue inner;

		private Enum enumValue;

		public override byte AsByte()
		{
			return inner.AsByte();
		}

		public override Type AsType()
		{
			return enumValue.GetType();
		}

		public override nint AsNativeInt()
		{
			long value;
			// In a 32-bit process the value comes from AsInt32, so it always fits the IntPtr
			// constructor's range.
			if (IntPtr.Size != 4)
			{
				value = AsInt64();
			}
			else
			{
				value = AsInt32();
			}
			return new IntPtr(value);
		}

		public override object GetValue()
		{
			return enumValue;
		}

		public override ConvertibleValue AsValue()
		{
			return inner.AsValue();
		}

		public override ulong AsUInt64()
		{
			return inner.AsUInt64();
		}

		public override void SetValue(object value)
		{
			// FromEnum needs the runtime enum type, so null is rejected here. A value that is not
			// an Enum fails the cast.
			if (value == null)
			{
				throw new ArgumentException();
			}
			enumValue = (Enum)value;
			inner = FromEnum(enumValue);
		}

		public override ConvertibleValue Dereference()
		{
			return new EnumAccessor(enumValue);
		}

		public override float AsSingle()
		{
			return inner.AsSingle();
		}

		private static ConvertibleValue FromEnum(Enum value)
		{
			// Enum.GetTypeCode gives the underlying type's code. Unsigned types are reinterpreted
			// as signed: a uint-backed value 4294967295 is stored as IntValue -1, and a
			// ulong-backed value above Int64.MaxValue becomes a negative Int64Constant. Any other
			// underlying type, such as char or bool, throws.
			switch (value.GetTypeCode())
			{
			case TypeCode.SByte:
			case TypeCode.Int16:
			case TypeCode.Int32:
				return new IntValue(Convert.ToInt32(value));
			case TypeCode.Byte:
			case TypeCode.UInt16:
			case TypeCode.UInt32:
				return new IntValue((int)Convert.ToUInt32(value));
			case TypeCode.Int64:
				return new Int64Constant(Convert.ToInt64(value));
			case TypeCode.UInt64:
				return new Int64Constant((long)Convert.ToUInt64(value));
			default:
				throw new InvalidOperationException();
			}
		}

		public override nuint AsUIntPtr()
		{
			ulong value;
			// This mirrors AsNativeInt: the width follows IntPtr.Size, and a 32-bit process reads
			// only AsUInt32.
			if (IntPtr.Size != 4)
			{
				value = AsUInt64();
			}
			else
			{
				value = AsUInt32();
			}
			return new UIntPtr(value);
		}

		public override int AsInt32()
		{
			return inner.AsInt32();
		}

		public override long AsInt64()
		{
			return inner.AsInt64();
		}

		public override object ReadAs(Type type, bool isUnsigned)
		{
			return inner.ReadAs(type, isUnsigned);
		}

		public override sbyte AsSByte()
		{
			return inner.AsSByte();
		}

		public override TypeCode GetTypeCode()
		{
			return inner.GetTypeCode();
		}

		public override ushort AsUInt16()
		{
			return inner.AsUInt16();
		}

		public override short AsInt16()
		{
			return inner.AsInt16();
		}

		public override double AsDouble()
		{
			return inner.AsDouble();
		}

		public override uint AsUInt32()
		{
			return inner.AsUInt32();
		}
	}

	private sealed partial class PointerAccessor : BaseHolder
	{
		/// <summary>
		/// SetValue uses this only to choose how many bytes to write. On reads, the width depends
		/// on which As method the caller uses.
		/// </summary>
		private Type ElementType;

		private IntPtr Pointer;

		public override sbyte AsSByte()
		{
			// Reads one byte and reinterprets it as signed, so 0xFF reads as -1.
			return (sbyte)Marshal.ReadByte(Pointer);
		}

		public override char AsChar()
		{
			return (char)Marshal.ReadInt16(Pointer);
		}

		public override Type AsType()
		{
			// Reports the reflection Pointer type, not the element type.
			return typeof(System.Reflection.Pointer);
		}

		public override void SetValue(object value)
		{
			if (value == null)
			{
				throw new ArgumentException();
			}
			// Numeric and char elements, enums included, are written at the width of the element
			// type. Other value-type elements are copied through marshalling, which writes the
			// marshaled layout of the whole struct. Remaining element types are written by the
			// runtime type of the value.
			TypeCode elementCode = Type.GetTypeCode(ElementType);
			// TypeCode Char through Double covers char, the eight integer types, float and double.
			// An int* target therefore writes four bytes even when the value is a byte, while a
			// decimal element goes to StructureToPtr.
			bool typedElement = elementCode >= TypeCode.Char && elementCode <= TypeCode.Double;
			if (ElementType.IsValueType && !typedElement)
			{
				// Passing false means nothing already at the address is released before it is
				// overwritten.
				Marshal.StructureToPtr(value, Pointer, false);
				return;
			}
			// When the element type is not a value type, such as object or a pointer type, the
			// value's own runtime type picks the width. A bool or string value then reaches the
			// default case and throws.
			switch (typedElement ? elementCode : Type.GetTypeCode(value.GetType()))
			{
			case TypeCode.Char:
				Marshal.WriteInt16(Pointer, Convert.ToChar(value));
				break;
			case TypeCode.SByte:
				Marshal.WriteByte(Pointer, (byte)Convert.ToSByte(value));
				break;
			case TypeCode.Byte:
				Marshal.WriteByte(Pointer, Convert.ToByte(value));
				break;
			case TypeCode.Int16:
				Marshal.WriteInt16(Pointer, Convert.ToInt16(value));
				break;
			case TypeCode.UInt16:
				Marshal.WriteInt16(Pointer, (short)Convert.ToUInt16(value));
				break;
			case TypeCode.Int32:
				Marshal.WriteInt32(Pointer, Convert.ToInt32(value));
				break;
			case TypeCode.UInt32:
				Marshal.WriteInt32(Pointer, (int)Convert.ToUInt32(value));
				break;
			case TypeCode.Int64:
				Marshal.WriteInt64(Pointer, Convert.ToInt64(value));
				break;
			case TypeCode.UInt64:
				Marshal.WriteInt64(Pointer, (long)Convert.ToUInt64(value));
				break;
			case TypeCode.Single:
				// A float is stored by its IEEE bit pattern: GetBytes then ToInt32 reinterpret the
				// four bytes, so 1.0f writes 0x3F800000.
				Marshal.WriteInt32(Pointer, BitConverter.ToInt32(BitConverter.GetBytes(Convert.ToSingle(value)), 0));
				break;
			case TypeCode.Double:
				Marshal.WriteInt64(Pointer, BitConverter.ToInt64(BitConverter.GetBytes(Convert.ToDouble(value)), 0));
				break;
			default:
				throw new ArgumentException();
			}
		}

		public override ConvertibleValue Dereference()
		{
			// The new accessor keeps the same address and element type and does not follow a
			// further level of indirection.
			return new PointerAccessor(Pointer, ElementType);
		}

		public override ushort AsUInt16()
		{
			return (ushort)Marshal.ReadInt16(Pointer);
		}

		public override double AsDouble()
		{
			// This reverses the Double write in SetValue: eight bytes are read as Int64 and their
			// bits reinterpreted as a double.
			long value = Marshal.ReadInt64(Pointer);
			byte[] bytes = BitConverter.GetBytes(value);
			return BitConverter.ToDouble(bytes, 0);
		}

		public override uint AsUInt32()
		{
			return (uint)Marshal.ReadInt32(Pointer);
		}

		public override float AsSingle()
		{
			return BitConverter.ToSingle(BitConverter.GetBytes(Marshal.ReadInt32(Pointer)), 0);
		}

		public override ulong AsUInt64()
		{
			return (ulong)Marshal.ReadInt64(Pointer);
		}
	}
}
