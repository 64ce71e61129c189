using System;
using System.Reflection;

public partial class ILInterpreter
{
	/// <summary>
	/// Root of every value the interpreter keeps on its stack, in locals or behind a reference.
	/// A primitive getter that a kind does not override converts the object from GetValue with
	/// System.Convert; the other members throw InvalidOperationException unless overridden.
	/// </summary>
	private abstract class ConvertibleValue
	{
		public virtual object GetValue()
		{
			throw new InvalidOperationException();
		}

		public virtual void SetValue(object value)
		{
			throw new InvalidOperationException();
		}

		public virtual Type AsType()
		{
			throw new InvalidOperationException();
		}

		public virtual TypeCode GetTypeCode()
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Returns a copy that a later SetValue on either side does not share.
		/// </summary>
		public virtual ConvertibleValue Dereference()
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// The unsigned view of the value. Kinds that have no separate unsigned form are their
		/// own view.
		/// </summary>
		public virtual ConvertibleValue AsValue()
		{
			return this;
		}

		/// <summary>
		/// The stack form used for arithmetic. Only NumericValue kinds have one, and the small
		/// integer kinds widen themselves to it.
		/// </summary>
		public virtual NumericValue AsPrimitive()
		{
			throw new InvalidOperationException();
		}

		public virtual object ReadAs(Type type, bool isUnsigned)
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Plain values report false; the reference-style holders report true.
		/// </summary>
		public virtual bool HasValue()
		{
			return false;
		}

		/// <summary>
		/// Writes the field on the object this value holds. A class instance or a boxed struct is
		/// changed in place.
		/// </summary>
		public virtual void SetField(FieldInfo field, object value)
		{
			field.SetValue(GetValue(), value);
		}

		public virtual bool AsBoolean()
		{
			return Convert.ToBoolean(GetValue());
		}

		public virtual char AsChar()
		{
			return Convert.ToChar(GetValue());
		}

		public virtual sbyte AsSByte()
		{
			return Convert.ToSByte(GetValue());
		}

		public virtual byte AsByte()
		{
			return Convert.ToByte(GetValue());
		}

		public virtual short AsInt16()
		{
			return Convert.ToInt16(GetValue());
		}

		public virtual ushort AsUInt16()
		{
			return Convert.ToUInt16(GetValue());
		}

		public virtual int AsInt32()
		{
			return Convert.ToInt32(GetValue());
		}

		public virtual uint AsUInt32()
		{
			return Convert.ToUInt32(GetValue());
		}

		public virtual long AsInt64()
		{
			return Convert.ToInt64(GetValue());
		}

		public virtual ulong AsUInt64()
		{
			return Convert.ToUInt64(GetValue());
		}

		public virtual float AsSingle()
		{
			return Convert.ToSingle(GetValue());
		}

		public virtual double AsDouble()
		{
			return Convert.ToDouble(GetValue());
		}

		public virtual nint AsNativeInt()
		{
			throw new InvalidOperationException();
		}

		public virtual nuint AsUIntPtr()
		{
			throw new InvalidOperationException();
		}

		public virtual unsafe void* AsPointer()
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// A null from GetValue gives null rather than an empty string.
		/// </summary>
		public override string ToString()
		{
			object value = GetValue();
			if (value == null)
			{
				return null;
			}
			return Convert.ToString(value);
		}
	}

	/// <summary>
	/// Base of the kinds that live on the evaluation stack as they are. They are their own stack
	/// form, and report TypeCode.Empty unless they hold a number.
	/// </summary>
	private abstract class NumericValue : ConvertibleValue
	{
		public override NumericValue AsPrimitive()
		{
			return this;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Empty;
		}
	}

	private sealed partial class IntValue : NumericValue
	{
		private int int32Value;

		public override object GetValue()
		{
			return int32Value;
		}

		public override Type AsType()
		{
			return typeof(int);
		}

		/// <summary>
		/// Sign-extends, so -1 stays -1.
		/// </summary>
		public override long AsInt64()
		{
			return int32Value;
		}

		/// <summary>
		/// Zero-extends like AsUIntPtr, so -1 gives 4294967295.
		/// </summary>
		public override ulong AsUInt64()
		{
			return (uint)int32Value;
		}

		public override unsafe void* AsPointer()
		{
			nint address = AsNativeInt();
			return address.ToPointer();
		}

		public static ConvertibleValue Or(ConvertibleValue left, ConvertibleValue right)
		{
			int leftValue = left.AsInt32();
			int rightValue = right.AsInt32();
			return new IntValue(leftValue | rightValue);
		}

		/// <summary>
		/// The count is masked to its low 5 bits. The unsigned path shifts in zeros, the signed
		/// one copies the sign bit, so -8 >> 1 gives 2147483644 unsigned and -4 signed.
		/// </summary>
		public static ConvertibleValue ShiftRight(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
		{
			int shift = right.AsInt32() & 0x1F;
			if (isUnsigned)
			{
				uint unsignedValue = left.AsUInt32();
				return new IntValue((int)(unsignedValue >> shift));
			}
			int value = left.AsInt32();
			return new IntValue(value >> shift);
		}

		public IntValue(int value)
		{
			int32Value = value;
		}
	}

	private sealed partial class StringConstant : NumericValue
	{
		public StringConstant(string value)
		{
			stringValue = value;
		}
	}

	private sealed partial class UInt16Constant : ConvertibleValue
	{
		public UInt16Constant(ushort value)
		{
			ushortValue = value;
		}
	}

	private sealed partial class BoolValue : ConvertibleValue
	{
		public BoolValue(bool value)
		{
			boolValue = value;
		}
	}

	private sealed partial class ByteConstant : ConvertibleValue
	{
		public ByteConstant(byte value)
		{
			byteValue = value;
		}
	}

	private sealed partial class SByteConstant : ConvertibleValue
	{
		public SByteConstant(sbyte value)
		{
			sbyteValue = value;
		}
	}

	private sealed partial class ObjectValue : NumericValue
	{
		public override Type AsType()
		{
			return typeof(object);
		}

		public ObjectValue(object value)
		{
			objectValue = value;
		}
	}

	private sealed partial class BoxedPointer : NumericValue
	{
		/// <summary>
		/// boxed is a System.Reflection.Pointer (or null) and type the pointer type it was boxed
		/// with. The numeric view is built at once, as SetValue does.
		/// </summary>
		public BoxedPointer(object boxed, Type type)
		{
			boxedValue = boxed;
			valueType = type;
			inner = WrapPointer(boxed);
		}
	}

	private sealed partial class BoxedStructHolder : NumericValue
	{
		public BoxedStructHolder(object value)
		{
			// Only boxed value types or null are accepted, as in SetValue.
			if (value != null && value as ValueType == null)
			{
				throw new ArgumentException();
			}
			boxedValue = value;
		}
	}

	private sealed partial class ArgumentsValue : NumericValue
	{
		public ArgumentsValue(Array value)
		{
			array = value;
		}
	}

	private sealed partial class ForwardingHolder : BaseHolder
	{
		public ForwardingHolder(ConvertibleValue value)
		{
			target = value;
		}
	}

	private sealed partial class FieldHolder : BaseHolder
	{
		public FieldHolder(FieldInfo fieldInfo, ConvertibleValue ownerValue)
		{
			field = fieldInfo;
			owner = ownerValue;
		}
	}

	private sealed partial class ArrayElementAccessor : BaseHolder
	{
		public ArrayElementAccessor(Array value, int elementIndex)
		{
			array = value;
			index = elementIndex;
		}
	}

	private sealed partial class MethodReference : NumericValue
	{
		public MethodReference(MethodBase value)
		{
			method = value;
		}
	}

	private sealed partial class UIntPtrAccessor : NumericValue
	{
		public UIntPtrAccessor(UIntPtr value)
		{
			pointer = value;
			inner = FromUIntPtr(pointer);
		}
	}

	private sealed partial class EnumAccessor : NumericValue
	{
		public EnumAccessor(Enum value)
		{
			enumValue = value;
			inner = FromEnum(enumValue);
		}
	}

	private sealed partial class PointerAccessor : BaseHolder
	{
		public PointerAccessor(IntPtr pointer, Type elementType)
		{
			Pointer = pointer;
			ElementType = elementType;
		}
	}
}
