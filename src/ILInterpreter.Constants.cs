/*
 * Wrapper value classes for the interpreter, each holding one typed field and exposing it through
 * the ConvertibleValue or NumericValue readers, SetValue, GetValue and Dereference. The readers
 * convert with plain C# casts, so out-of-range values wrap or truncate in an unchecked context,
 * while SetValue goes through System.Convert, which throws on out-of-range or unparsable input.
 * AsPrimitive widens the small integer kinds to IntValue and the ulong kind to Int64Constant.
 * Dereference returns a fresh instance holding the same stored value. Three static comparison
 * helpers return an IntValue that is 16 on equality and 2 or 32 otherwise.
 */
using System;

public partial class ILInterpreter
{
	private sealed partial class DoubleConstant : NumericValue
	{
		/// <summary>
		/// Truncates toward zero, so 3.9 gives 3. Values outside ulong's range give an unspecified
		/// result in an unchecked context.
		/// </summary>
		public override ulong AsUInt64()
		{
			return (ulong)doubleValue;
		}

		public override Type AsType()
		{
			return typeof(double);
		}

		public override void SetValue(object value)
		{
			doubleValue = (double)value;
		}

		public override int AsInt32()
		{
			return (int)doubleValue;
		}

		/// <summary>
		/// The conversion width follows the process pointer size: on a 4-byte platform the double
		/// is first truncated to int so it fits a 32-bit IntPtr, and otherwise it is truncated to
		/// long. Either way 2.9 yields 2 and -2.9 yields -2.
		/// </summary>
		public override nint AsNativeInt()
		{
			long value;
			if (System.IntPtr.Size != 4)
			{
				value = (long)doubleValue;
			}
			else
			{
				value = (int)doubleValue;
			}
			return new System.IntPtr(value);
		}

		/// <summary>
		/// When unwrap is set, AsValue is called on each operand before it is read as a double, so
		/// the two sides are compared as doubles whatever their stored kinds.
		/// </summary>
		public static ConvertibleValue CompareValues(ConvertibleValue left, ConvertibleValue right, bool unwrap)
		{
			ConvertibleValue leftValue = unwrap ? left.AsValue() : left;
			double leftNumber = leftValue.AsDouble();
			ConvertibleValue rightValue = unwrap ? right.AsValue() : right;
			double rightNumber = rightValue.AsDouble();
			int result;
			// Gives 16 when equal, 2 when left is greater, and 32 otherwise. Because the second
			// test is !(left > right), a NaN on either side fails both comparisons and lands on
			// 32. For example, NaN against 1.0 gives 32, and 5.0 against 1.0 gives 2.
			if (leftNumber == rightNumber)
			{
				result = 16;
			}
			else if (!(leftNumber > rightNumber))
			{
				result = 32;
			}
			else
			{
				result = 2;
			}
			return new IntValue(result);
		}

		public DoubleConstant(double value)
		{
			doubleValue = value;
		}
	}
	private sealed partial class StringConstant : NumericValue
	{
		/// <summary>
		/// May be null. SetValue keeps null as null, and GetValue and ToString return it unchanged.
		/// </summary>
		private string stringValue;

		public override Type AsType()
		{
			return typeof(string);
		}

		/// <summary>
		/// True for any non-null string, whatever its contents.
		/// </summary>
		public override bool AsBoolean()
		{
			return stringValue != null;
		}

		public override ConvertibleValue Dereference()
		{
			return new StringConstant(stringValue);
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}

		/// <summary>
		/// Non-null input goes through Convert.ToString, so the number 42 is stored as the text
		/// "42". Null is not converted and stays null.
		/// </summary>
		public override void SetValue(object value)
		{
			string text;
			if (value == null)
			{
				text = null;
			}
			else
			{
				text = System.Convert.ToString(value);
			}
			stringValue = text;
		}

		public override object GetValue()
		{
			return stringValue;
		}

		public override string ToString()
		{
			return stringValue;
		}
	}
	/// <summary>
	/// Holds a short. In an unchecked context the narrowing readers reinterpret its bits, so -1
	/// reads as 255 from AsByte and 65535 from AsUInt16, while AsInt32 sign-extends and keeps -1.
	/// </summary>
	private sealed class Int16Constant : ConvertibleValue
	{
		private short shortValue;

		/// <summary>
		/// Widens through AsInt32, so the short -5 becomes the IntValue -5.
		/// </summary>
		public override NumericValue AsPrimitive()
		{
			int value = AsInt32();
			return new IntValue(value);
		}

		public override byte AsByte()
		{
			return (byte)shortValue;
		}

		/// <summary>
		/// Returns a new instance holding the same short, so SetValue on the copy leaves this one
		/// unchanged.
		/// </summary>
		public override ConvertibleValue Dereference()
		{
			return new Int16Constant(shortValue);
		}

		/// <summary>
		/// Convert.ToInt16 throws OverflowException outside -32768..32767, unlike the cast-based
		/// readers, which never throw.
		/// </summary>
		public override void SetValue(object value)
		{
			shortValue = System.Convert.ToInt16(value);
		}

		public override object GetValue()
		{
			return shortValue;
		}

		public override ushort AsUInt16()
		{
			return (ushort)shortValue;
		}

		public override uint AsUInt32()
		{
			return (uint)shortValue;
		}

		public override sbyte AsSByte()
		{
			return (sbyte)shortValue;
		}

		public override short AsInt16()
		{
			return shortValue;
		}

		public override int AsInt32()
		{
			return shortValue;
		}

		public Int16Constant(short value)
		{
			shortValue = value;
		}
	}
	private sealed partial class UInt16Constant : ConvertibleValue
	{
		private ushort ushortValue;

		public override uint AsUInt32()
		{
			return ushortValue;
		}

		/// <summary>
		/// Convert.ToUInt16 throws OverflowException for negative numbers or numbers above 65535.
		/// </summary>
		public override void SetValue(object value)
		{
			ushortValue = System.Convert.ToUInt16(value);
		}

		/// <summary>
		/// Keeps only the low 8 bits: 200 reads as -56, and 0x1234 reads as 0x34 (52).
		/// </summary>
		public override sbyte AsSByte()
		{
			return (sbyte)ushortValue;
		}

		public override byte AsByte()
		{
			return (byte)ushortValue;
		}

		public override int AsInt32()
		{
			return ushortValue;
		}

		public override object GetValue()
		{
			return ushortValue;
		}

		/// <summary>
		/// Zero-extends, so 65535 becomes the IntValue 65535, not -1.
		/// </summary>
		public override NumericValue AsPrimitive()
		{
			int value = AsInt32();
			return new IntValue(value);
		}

		/// <summary>
		/// 65535 reads as -1 here, because the cast treats the 16 bits as signed.
		/// </summary>
		public override short AsInt16()
		{
			return (short)ushortValue;
		}

		public override ConvertibleValue Dereference()
		{
			return new UInt16Constant(ushortValue);
		}

		public override Type AsType()
		{
			return typeof(ushort);
		}

		public override ushort AsUInt16()
		{
			return ushortValue;
		}
	}
	private sealed partial class BoolValue : ConvertibleValue
	{
		private bool boolValue;

		/// <summary>
		/// Convert.ToBoolean treats any nonzero number as true and parses "True" or "False" without
		/// regard to case. Other strings throw FormatException.
		/// </summary>
		public override void SetValue(object value)
		{
			boolValue = System.Convert.ToBoolean(value);
		}

		/// <summary>
		/// Maps false to 0 and true to 1. AsPrimitive builds its IntValue from this result.
		/// </summary>
		public override int AsInt32()
		{
			if (!boolValue)
			{
				return 0;
			}
			return 1;
		}

		public override ConvertibleValue Dereference()
		{
			return new BoolValue(boolValue);
		}

		public override object GetValue()
		{
			return boolValue;
		}

		public override NumericValue AsPrimitive()
		{
			int value = AsInt32();
			return new IntValue(value);
		}
	}
	/// <summary>
	/// Holds a UTF-16 code unit. The readers return its numeric code, zero-extended for the wider
	/// types and cut to the low bits for byte, sbyte and short.
	/// </summary>
	private sealed class CharConstant : ConvertibleValue
	{
		private char charValue;

		/// <summary>
		/// Code 65 ('A') stays 65, but code 200 reads as -56.
		/// </summary>
		public override sbyte AsSByte()
		{
			return (sbyte)charValue;
		}

		public override uint AsUInt32()
		{
			return charValue;
		}

		/// <summary>
		/// Codes above 32767 turn negative, so 0xFFFF reads as -1.
		/// </summary>
		public override short AsInt16()
		{
			return (short)charValue;
		}

		public override ConvertibleValue Dereference()
		{
			return new CharConstant(charValue);
		}

		public override void SetValue(object value)
		{
			// Convert.ToChar accepts a one-character string or an integer in 0..65535. It throws
			// for longer strings and for out-of-range numbers.
			charValue = System.Convert.ToChar(value);
		}

		public override int AsInt32()
		{
			return charValue;
		}

		public override NumericValue AsPrimitive()
		{
			return new IntValue(AsInt32());
		}

		public override object GetValue()
		{
			return charValue;
		}

		public override ushort AsUInt16()
		{
			return charValue;
		}

		public override byte AsByte()
		{
			return (byte)charValue;
		}

		public CharConstant(char value)
		{
			charValue = value;
		}
	}
	private sealed partial class ByteConstant : ConvertibleValue
	{
		private byte byteValue;

		public override uint AsUInt32()
		{
			return byteValue;
		}

		public override object GetValue()
		{
			return byteValue;
		}

		public override NumericValue AsPrimitive()
		{
			return new IntValue(AsInt32());
		}

		public override ConvertibleValue Dereference()
		{
			return new ByteConstant(byteValue);
		}

		public override ushort AsUInt16()
		{
			return byteValue;
		}

		public override void SetValue(object value)
		{
			byteValue = System.Convert.ToByte(value);
		}

		/// <summary>
		/// This is the only reader here that can change the sign: 255 reads as -1. All the others
		/// zero-extend.
		/// </summary>
		public override sbyte AsSByte()
		{
			return (sbyte)byteValue;
		}

		public override byte AsByte()
		{
			return byteValue;
		}

		public override short AsInt16()
		{
			return byteValue;
		}

		public override int AsInt32()
		{
			return byteValue;
		}
	}
	private sealed partial class SByteConstant : ConvertibleValue
	{
		private sbyte sbyteValue;

		public override byte AsByte()
		{
			return (byte)sbyteValue;
		}

		public override sbyte AsSByte()
		{
			return sbyteValue;
		}

		public override NumericValue AsPrimitive()
		{
			return new IntValue(AsInt32());
		}

		public override ConvertibleValue Dereference()
		{
			return new SByteConstant(sbyteValue);
		}

		public override short AsInt16()
		{
			return sbyteValue;
		}

		public override object GetValue()
		{
			return sbyteValue;
		}

		/// <summary>
		/// The sign bits carry into the unsigned readers: -1 reads as 65535 here and as 4294967295
		/// from AsUInt32. AsInt16 and AsInt32 keep -1.
		/// </summary>
		public override ushort AsUInt16()
		{
			return (ushort)sbyteValue;
		}

		public override void SetValue(object value)
		{
			sbyteValue = System.Convert.ToSByte(value);
		}

		public override uint AsUInt32()
		{
			return (uint)sbyteValue;
		}

		public override int AsInt32()
		{
			return sbyteValue;
		}
	}
	private sealed class UInt32Constant : ConvertibleValue
	{
		private uint uintValue;

		public override void SetValue(object value)
		{
			uintValue = System.Convert.ToUInt32(value);
		}

		/// <summary>
		/// Reuses AsInt32, so 4294967295 becomes the IntValue -1. The stored bits are kept, not the
		/// magnitude.
		/// </summary>
		public override NumericValue AsPrimitive()
		{
			int value = AsInt32();
			return new IntValue(value);
		}

		public override ConvertibleValue Dereference()
		{
			return new UInt32Constant(uintValue);
		}

		public override byte AsByte()
		{
			return (byte)uintValue;
		}

		public override Type AsType()
		{
			return typeof(uint);
		}

		public override uint AsUInt32()
		{
			return uintValue;
		}

		public override short AsInt16()
		{
			return (short)uintValue;
		}

		public override ushort AsUInt16()
		{
			return (ushort)uintValue;
		}

		public override object GetValue()
		{
			return uintValue;
		}

		public override int AsInt32()
		{
			return (int)uintValue;
		}

		public override sbyte AsSByte()
		{
			return (sbyte)uintValue;
		}

		public UInt32Constant(uint value)
		{
			uintValue = value;
		}
	}
	private sealed class UInt64Constant : ConvertibleValue
	{
		private ulong ulongValue;

		public override void SetValue(object value)
		{
			ulongValue = System.Convert.ToUInt64(value);
		}

		public override ushort AsUInt16()
		{
			return (ushort)ulongValue;
		}

		public override Type AsType()
		{
			return typeof(ulong);
		}

		public override ulong AsUInt64()
		{
			return ulongValue;
		}

		public override sbyte AsSByte()
		{
			return (sbyte)ulongValue;
		}

		public override byte AsByte()
		{
			return (byte)ulongValue;
		}

		public override uint AsUInt32()
		{
			return (uint)ulongValue;
		}

		public override ConvertibleValue Dereference()
		{
			return new UInt64Constant(ulongValue);
		}

		public override long AsInt64()
		{
			return (long)ulongValue;
		}

		/// <summary>
		/// Unlike the narrower kinds, this widens to Int64Constant through AsInt64, so
		/// ulong.MaxValue becomes the 64-bit value -1.
		/// </summary>
		public override NumericValue AsPrimitive()
		{
			return new Int64Constant(AsInt64());
		}

		public override object GetValue()
		{
			return ulongValue;
		}

		public override short AsInt16()
		{
			return (short)ulongValue;
		}

		/// <summary>
		/// Keeps only the low 32 bits, so 0x1_0000_0005 reads as 5.
		/// </summary>
		public override int AsInt32()
		{
			return (int)ulongValue;
		}

		public UInt64Constant(ulong value)
		{
			ulongValue = value;
		}
	}
	private sealed partial class ObjectValue : NumericValue
	{
		/// <summary>
		/// May be null; AsBoolean reports whether it is set.
		/// </summary>
		private object objectValue;

		public override object GetValue()
		{
			return objectValue;
		}

		public override void SetValue(object value)
		{
			objectValue = value;
		}

		/// <summary>
		/// Both operands are typed object, so == compares references, not Equals: two separate
		/// boxes of 5 are unequal. The same reference or two nulls gives 16. Otherwise the result
		/// is 32 when right is non-null, even when left is null, and 2 only when right is null and
		/// left is not.
		/// </summary>
		public static ConvertibleValue CompareObjects(ConvertibleValue left, ConvertibleValue right)
		{
			object leftObject = left.GetValue();
			object rightObject = right.GetValue();
			int result;
			if (leftObject == rightObject)
			{
				result = 16;
			}
			else if (rightObject != null)
			{
				result = 32;
			}
			else
			{
				result = 2;
			}
			return new IntValue(result);
		}

		/// <summary>
		/// Copies only the reference, so the copy and the original share the referenced object.
		/// </summary>
		public override ConvertibleValue Dereference()
		{
			return new ObjectValue(objectValue);
		}

		public override bool AsBoolean()
		{
			return objectValue != null;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}
	}
	private sealed partial class BoxedPointer : NumericValue
	{
		/// <summary>
		/// AsType returns this field, and SetValue does not change it.
		/// </summary>
		private Type valueType;

		/// <summary>
		/// SetValue builds this numeric view through WrapPointer. AsUInt64, AsInt64 and AsUInt32
		/// all delegate to it.
		/// </summary>
		private ConvertibleValue inner;

		/// <summary>
		/// The raw object passed to SetValue. GetValue returns it, and AsBoolean tests it for null.
		/// </summary>
		private object boxedValue;

		/// <summary>
		/// Either left or right must be a BoxedPointer, or the cast below throws
		/// InvalidCastException. When the wrapped side reports TypeCode.UInt32, both operands are
		/// compared at 32 bits; otherwise they are compared at 64 bits. The unsigned flag chooses
		/// the reading of the bits. For example, 0xFFFFFFFF against 1 gives 2 when unsigned and 32
		/// when signed, because the signed reading is -1.
		/// </summary>
		public static ConvertibleValue CompareMixed(ConvertibleValue left, ConvertibleValue right, bool unsigned)
		{
			// Whichever side is a BoxedPointer decides the comparison width. When both sides are,
			// the left one decides.
			BoxedPointer wrapped;
			if (left is BoxedPointer)
			{
				wrapped = (BoxedPointer)left;
			}
			else
			{
				wrapped = (BoxedPointer)right;
			}
			int result;
			if (wrapped.GetTypeCode() == TypeCode.UInt32)
			{
				if (unsigned)
				{
					// Each side is read through its own class's AsUInt32, so a non-wrapped
					// SByteConstant holding -1 becomes 4294967295 here.
					uint leftNumber = left.AsUInt32();
					uint rightNumber = right.AsUInt32();
					if (leftNumber == rightNumber)
					{
						result = 16;
					}
					else if (leftNumber <= rightNumber)
					{
						result = 32;
					}
					else
					{
						result = 2;
					}
				}
				else
				{
					int leftNumber = left.AsInt32();
					int rightNumber = right.AsInt32();
					if (leftNumber == rightNumber)
					{
						result = 16;
					}
					else if (leftNumber <= rightNumber)
					{
						result = 32;
					}
					else
					{
						result = 2;
					}
				}
			}
			else if (unsigned)
			{
				ulong leftNumber = left.AsUInt64();
				ulong rightNumber = right.AsUInt64();
				if (leftNumber == rightNumber)
				{
					result = 16;
				}
				else if (leftNumber <= rightNumber)
				{
					result = 32;
				}
				else
				{
					result = 2;
				}
			}
			else
			{
				// On this signed 64-bit path, 0xFFFFFFFFFFFFFFFF reads as -1, so against 0 it
				// gives 32. The unsigned path above gives 2 for the same pair.
				long leftNumber = left.AsInt64();
				long rightNumber = right.AsInt64();
				if (leftNumber == rightNumber)
				{
					result = 16;
				}
				else if (leftNumber <= rightNumber)
				{
					result = 32;
				}
				else
				{
					result = 2;
				}
			}
			return new IntValue(result);
		}

		/// <summary>
		/// Both fields are replaced together, so after each call GetValue and the numeric readers
		/// describe the same value.
		/// </summary>
		public override void SetValue(object value)
		{
			boxedValue = value;
			inner = WrapPointer(value);
		}

		public override ulong AsUInt64()
		{
			return inner.AsUInt64();
		}

		public override long AsInt64()
		{
			return inner.AsInt64();
		}

		public override object GetValue()
		{
			return boxedValue;
		}

		public override uint AsUInt32()
		{
			return inner.AsUInt32();
		}

		public override Type AsType()
		{
			return valueType;
		}

		public override bool AsBoolean()
		{
			return boxedValue != null;
		}
	}
}
