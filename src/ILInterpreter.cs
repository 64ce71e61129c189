/*
 * Models 32-bit and 64-bit integer values for an IL interpreter, with conversions to other
 * primitive types and static arithmetic, bitwise and comparison helpers. Each static helper reads
 * its two ConvertibleValue operands through AsInt32/AsUInt32 or AsInt64/AsUInt64, computes, and
 * returns a new value object rather than changing either operand. The isUnsigned flag picks a
 * signed or unsigned view of the same bits, and checkOverflow picks between wrapping and throwing
 * arithmetic. ReadAs converts a stored int into a requested runtime type with overflow checks. The
 * compare helpers return an IntValue flag code rather than a boolean.
 */
using System;

public partial class ILInterpreter
{
	private sealed partial class IntValue : NumericValue
	{
		public override uint AsUInt32()
		{
			// The cast keeps all 32 bits, so -1 reads as 4294967295 when compiled unchecked, the
			// C# default.
			return (uint)int32Value;
		}

		public override float AsSingle()
		{
			return int32Value;
		}

		public override bool AsBoolean()
		{
			return int32Value != 0;
		}

		public static ConvertibleValue Xor(ConvertibleValue left, ConvertibleValue right)
		{
			int leftValue = left.AsInt32();
			int rightValue = right.AsInt32();
			return new IntValue(leftValue ^ rightValue);
		}

		public override ushort AsUInt16()
		{
			return (ushort)int32Value;
		}

		/// <summary>
		/// The unsigned path reinterprets both operands, so -2 / 2 becomes 4294967294 / 2 =
		/// 2147483647. A zero divisor throws DivideByZeroException on either path.
		/// </summary>
		public static ConvertibleValue Divide(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
		{
			int value;
			if (isUnsigned)
			{
				uint leftValue = left.AsUInt32();
				uint rightValue = right.AsUInt32();
				// A quotient above int.MaxValue is stored as the negative int with the same bits.
				value = (int)(leftValue / rightValue);
			}
			else
			{
				int leftValue = left.AsInt32();
				int rightValue = right.AsInt32();
				value = leftValue / rightValue;
			}
			return new IntValue(value);
		}

		public override nuint AsUIntPtr()
		{
			return new UIntPtr((uint)int32Value);
		}

		public static ConvertibleValue And(ConvertibleValue left, ConvertibleValue right)
		{
			int leftValue = left.AsInt32();
			int rightValue = right.AsInt32();
			return new IntValue(leftValue & rightValue);
		}

		public static ConvertibleValue ShiftLeft(ConvertibleValue left, ConvertibleValue right)
		{
			int leftValue = left.AsInt32();
			// Masking keeps the shift count in 0..31, so a shift of 33 acts as a shift of 1.
			int shift = right.AsInt32() & 0x1F;
			return new IntValue(leftValue << shift);
		}

		/// <summary>
		/// With isUnsigned, -1 % 10 is computed as 4294967295 % 10 = 5. The signed path gives -1.
		/// </summary>
		public static ConvertibleValue Remainder(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
		{
			if (isUnsigned)
			{
				uint leftValue = left.AsUInt32();
				uint rightValue = right.AsUInt32();
				return new IntValue((int)(leftValue % rightValue));
			}
			int signedLeft = left.AsInt32();
			int signedRight = right.AsInt32();
			return new IntValue(signedLeft % signedRight);
		}

		public override sbyte AsSByte()
		{
			return (sbyte)int32Value;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Int32;
		}

		public override double AsDouble()
		{
			return int32Value;
		}

		public static ConvertibleValue OnesComplement(ConvertibleValue operand)
		{
			return new IntValue(~operand.AsInt32());
		}

		/// <summary>
		/// Returns a new object, so a later SetValue on the result leaves this value unchanged.
		/// </summary>
		public override ConvertibleValue Dereference()
		{
			return new IntValue(int32Value);
		}

		public override void SetValue(object value)
		{
			// Convert.ToInt32 rounds fractional numbers to the nearest even integer and throws
			// OverflowException when the value is out of range.
			int32Value = Convert.ToInt32(value);
		}

		public override nint AsNativeInt()
		{
			return new IntPtr(int32Value);
		}

		public static ConvertibleValue Negate(ConvertibleValue operand)
		{
			// Unchecked negation of int.MinValue wraps back to int.MinValue.
			return new IntValue(-operand.AsInt32());
		}

		public static ConvertibleValue Subtract(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
		{
			int value;
			if (isUnsigned)
			{
				uint leftValue = left.AsUInt32();
				uint rightValue = right.AsUInt32();
				// When checked, 1 - 2 throws OverflowException. When unchecked, it gives
				// 4294967295, which is stored as -1.
				uint result = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
				value = (int)result;
			}
			else
			{
				int leftValue = left.AsInt32();
				int rightValue = right.AsInt32();
				value = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
			}
			return new IntValue(value);
		}

		public static ConvertibleValue Multiply(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
		{
			int value;
			if (isUnsigned)
			{
				uint leftValue = left.AsUInt32();
				uint rightValue = right.AsUInt32();
				// A checked unsigned product above uint.MaxValue throws. Otherwise the low 32 bits
				// are kept.
				uint result = checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue;
				value = (int)result;
			}
			else
			{
				int leftValue = left.AsInt32();
				int rightValue = right.AsInt32();
				value = checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue;
			}
			return new IntValue(value);
		}

		public override ConvertibleValue AsValue()
		{
			// Reinterprets the bits as unsigned, so a stored -1 becomes a UInt32Constant of
			// 4294967295.
			return new UInt32Constant((uint)int32Value);
		}

		/// <summary>
		/// Narrowing with isUnsigned first views the stored bits as uint. Conversions that do not
		/// fit throw OverflowException.
		/// </summary>
		public override object ReadAs(Type type, bool isUnsigned)
		{
			if (type == typeof(IntPtr))
			{
				// A 4-byte IntPtr means a 32-bit process, where the value must fit in an int.
				if (IntPtr.Size == 4)
				{
					// The checked scope covers both casts, so with isUnsigned a negative stored
					// value throws here.
					int value = isUnsigned ? checked((int)(uint)int32Value) : int32Value;
					return new IntPtr(value);
				}
				// Zero-extends under isUnsigned, so -1 becomes 4294967295 on a 64-bit process.
				long wideValue = isUnsigned ? (long)(uint)int32Value : int32Value;
				return new IntPtr(wideValue);
			}
			if (type == typeof(UIntPtr))
			{
				// The signed view throws for a negative value. The unsigned view keeps the bits.
				uint value = isUnsigned ? (uint)int32Value : checked((uint)int32Value);
				return new UIntPtr(value);
			}
			switch (Type.GetTypeCode(type))
			{
			case TypeCode.SByte:
			{
				sbyte result;
				if (!isUnsigned)
				{
					result = checked((sbyte)int32Value);
				}
				else
				{
					// The checked scope covers both casts, so a negative value throws first. A
					// value above 127 then throws at the sbyte cast.
					uint unsignedValue = checked((uint)int32Value);
					result = checked((sbyte)unsignedValue);
				}
				return result;
			}
			case TypeCode.Byte:
			{
				byte result;
				if (!isUnsigned)
				{
					result = checked((byte)int32Value);
				}
				else
				{
					// The checked scope covers both casts, so a negative value throws even with
					// isUnsigned.
					result = checked((byte)(uint)int32Value);
				}
				return result;
			}
			case TypeCode.Int16:
			{
				short result;
				if (!isUnsigned)
				{
					result = checked((short)int32Value);
				}
				else
				{
					uint unsignedValue = checked((uint)int32Value);
					result = checked((short)unsignedValue);
				}
				return result;
			}
			case TypeCode.UInt16:
			{
				ushort result;
				if (!isUnsigned)
				{
					result = checked((ushort)int32Value);
				}
				else
				{
					uint unsignedValue = checked((uint)int32Value);
					result = checked((ushort)unsignedValue);
				}
				return result;
			}
			case TypeCode.Int32:
			{
				int result;
				if (!isUnsigned)
				{
					result = int32Value;
				}
				else
				{
					// Under isUnsigned a negative value throws, and a non-negative value is
					// returned unchanged.
					uint unsignedValue = checked((uint)int32Value);
					result = checked((int)unsignedValue);
				}
				return result;
			}
			case TypeCode.UInt32:
			{
				// Reinterprets under isUnsigned (-1 gives 4294967295). Throws for a negative value
				// otherwise.
				uint result = isUnsigned ? (uint)int32Value : checked((uint)int32Value);
				return result;
			}
			case TypeCode.Int64:
			{
				// The unsigned view zero-extends and the signed view sign-extends: -1 gives
				// 4294967295 or -1.
				long result = isUnsigned ? (long)(uint)int32Value : int32Value;
				return result;
			}
			case TypeCode.UInt64:
			{
				// The isUnsigned branch sits outside checked, so -1 becomes 4294967295 before
				// widening to ulong.
				ulong result = isUnsigned ? (uint)int32Value : checked((uint)int32Value);
				return result;
			}
			case TypeCode.Double:
			{
				// Under isUnsigned, -1 converts to 4294967295.0.
				double result = isUnsigned ? (double)(uint)int32Value : int32Value;
				return result;
			}
			}
			// Type codes not handled above, such as Single, Boolean or String, end here.
			throw new ArgumentException();
		}

		public static ConvertibleValue Add(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
		{
			int value;
			if (isUnsigned)
			{
				uint leftValue = left.AsUInt32();
				uint rightValue = right.AsUInt32();
				uint result = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
				value = (int)result;
			}
			else
			{
				int leftValue = left.AsInt32();
				int rightValue = right.AsInt32();
				value = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
			}
			return new IntValue(value);
		}

		public override short AsInt16()
		{
			return (short)int32Value;
		}

		// Comparison flags: 0x10 equal, 0x20 less, 0x02 greater.
		public static ConvertibleValue Compare(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
		{
			// The unsigned path compares bit patterns, so -1 against 1 yields 0x02 (greater) there
			// and 0x20 (less) on the signed path.
			int flags;
			if (isUnsigned)
			{
				uint leftValue = left.AsUInt32();
				uint rightValue = right.AsUInt32();
				if (leftValue == rightValue)
				{
					flags = 0x10;
				}
				else if (leftValue > rightValue)
				{
					flags = 0x02;
				}
				else
				{
					flags = 0x20;
				}
			}
			else
			{
				int leftValue = left.AsInt32();
				int rightValue = right.AsInt32();
				if (leftValue == rightValue)
				{
					flags = 0x10;
				}
				else if (leftValue > rightValue)
				{
					flags = 0x02;
				}
				else
				{
					flags = 0x20;
				}
			}
			return new IntValue(flags);
		}

		public override byte AsByte()
		{
			return (byte)int32Value;
		}

		public override char AsChar()
		{
			return (char)int32Value;
		}

		public override int AsInt32()
		{
			return int32Value;
		}
	}

	private sealed partial class Int64Constant : NumericValue
	{
		/// <summary>
		/// The current value, replaced in place by SetValue.
		/// </summary>
		private long int64Value;

		public override ushort AsUInt16()
		{
			return (ushort)int64Value;
		}

		public override Type AsType()
		{
			return typeof(long);
		}

		public override byte AsByte()
		{
			return (byte)int64Value;
		}

		public override IntPtr AsNativeInt()
		{
			// In a 32-bit process only the low 32 bits are kept when compiled unchecked:
			// 0x1_0000_0005 becomes 5.
			if (IntPtr.Size == 4)
			{
				int value = (int)int64Value;
				return new IntPtr(value);
			}
			return new IntPtr(int64Value);
		}

		public override ConvertibleValue AsValue()
		{
			// Reinterprets the bits, so -1 becomes a UInt64Constant of 18446744073709551615.
			return new UInt64Constant((ulong)int64Value);
		}

		// Comparison flags: 0x10 equal, 0x20 less, 0x02 greater.
		public static ConvertibleValue CompareTo(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
		{
			int flags;
			if (isUnsigned)
			{
				ulong leftValue = left.AsUInt64();
				ulong rightValue = right.AsUInt64();
				if (leftValue == rightValue)
				{
					flags = 0x10;
				}
				else if (leftValue <= rightValue)
				{
					flags = 0x20;
				}
				else
				{
					flags = 0x02;
				}
			}
			else
			{
				long leftValue = left.AsInt64();
				long rightValue = right.AsInt64();
				if (leftValue == rightValue)
				{
					flags = 0x10;
				}
				else if (leftValue <= rightValue)
				{
					flags = 0x20;
				}
				else
				{
					flags = 0x02;
				}
			}
			// The flag codes match IntValue.Compare and are returned as an IntValue, not a 64-bit
			// value.
			return new IntValue(flags);
		}

		public override bool AsBoolean()
		{
			return int64Value != 0;
		}

		public override void SetValue(object value)
		{
			// Convert.ToInt64 rounds fractional numbers to the nearest even integer and throws
			// when the value is out of range.
			int64Value = Convert.ToInt64(value);
		}

		public override object GetValue()
		{
			return int64Value;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Int64;
		}

		public static ConvertibleValue Or(ConvertibleValue left, ConvertibleValue right)
		{
			long leftValue = left.AsInt64();
			long rightValue = right.AsInt64();
			return new Int64Constant(leftValue | rightValue);
		}

		public static ConvertibleValue And(ConvertibleValue left, ConvertibleValue right)
		{
			long leftValue = left.AsInt64();
			long rightValue = right.AsInt64();
			return new Int64Constant(leftValue & rightValue);
		}

		public override uint AsUInt32()
		{
			return (uint)int64Value;
		}

		public static ConvertibleValue Divide(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
		{
			long value;
			if (isUnsigned)
			{
				ulong leftValue = left.AsUInt64();
				ulong rightValue = right.AsUInt64();
				// Both operands are reinterpreted as ulong, and a zero divisor throws
				// DivideByZeroException.
				value = (long)(leftValue / rightValue);
			}
			else
			{
				long leftValue = left.AsInt64();
				long rightValue = right.AsInt64();
				value = leftValue / rightValue;
			}
			return new Int64Constant(value);
		}

		public static ConvertibleValue Negate(ConvertibleValue operand)
		{
			long value = operand.AsInt64();
			// Unchecked negation of long.MinValue wraps to long.MinValue.
			return new Int64Constant(-value);
		}

		public override short AsInt16()
		{
			return (short)int64Value;
		}
	}
}
