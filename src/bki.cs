using System;

public partial class bki
{
    private sealed partial class blg : ble
    {
        public static bld mai(bld operand, bld shift, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong bits = operand.__ncb534f18951b57212c52264b();
                int count = shift.__n21dc7d8353d73c4b0ce092b4();
                // The count is masked to its low six bits, so 65 shifts by 1 and 64 by 0. The
                // unsigned path shifts in zero bits: ulong.MaxValue >> 60 gives 15.
                return new blg((long)(bits >> (count & 63)));
            }

            long number = operand.__n9da50fdb50ac732b6b5cdcfc();
            int amount = shift.__n21dc7d8353d73c4b0ce092b4();
            // The signed shift copies the sign bit, so -16 >> 2 gives -4. The count is masked the
            // same way as in the unsigned path.
            return new blg(number >> (amount & 63));
        }

        public override double __n2f3b6023c8231b2b50c5e8ba()
        {
            return mab;
        }

        public override uint __n00d0cba9f0e21821244397f3()
        {
            // The narrowing cast keeps only the low 32 bits, so 0x1_0000_0001 gives 1.
            return (uint)mab;
        }

        public override TypeCode __nb0fd3983c81ef155b47ed1d8()
        {
            return TypeCode.Int64;
        }

        public override ulong __ncb534f18951b57212c52264b()
        {
            return (ulong)mab;
        }

        public static bld maj(bld left, bld right, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                ulong first = left.__ncb534f18951b57212c52264b();
                ulong second = right.__ncb534f18951b57212c52264b();
                if (first == second)
                {
                    // Comparison results are codes, not booleans: 8 for equal, 2 for less, 16 for
                    // greater. The unsigned path compares the raw bits, so -1 is greater than 0
                    // here.
                    result = 8;
                }
                else if (first <= second)
                {
                    result = 2;
                }
                else
                {
                    result = 16;
                }
            }
            else
            {
                long first = left.__n9da50fdb50ac732b6b5cdcfc();
                long second = right.__n9da50fdb50ac732b6b5cdcfc();
                if (first == second)
                {
                    result = 8;
                }
                else if (first <= second)
                {
                    result = 2;
                }
                else
                {
                    result = 16;
                }
            }

            return new blf(result);
        }

        public static bld mak(bld left, bld right, bool isChecked, bool isUnsigned)
        {
            long product;
            if (isUnsigned)
            {
                ulong first = left.__ncb534f18951b57212c52264b();
                ulong second = right.__ncb534f18951b57212c52264b();
                // With isChecked, an unsigned product past ulong.MaxValue throws
                // OverflowException. Without it, the product wraps modulo 2^64.
                ulong bits = isChecked ? checked(first * second) : first * second;
                // The cast keeps the bit pattern, so a result above long.MaxValue is stored as a
                // negative long. For example, ulong.MaxValue becomes -1.
                product = (long)bits;
            }
            else
            {
                long first = left.__n9da50fdb50ac732b6b5cdcfc();
                long second = right.__n9da50fdb50ac732b6b5cdcfc();
                // With isChecked, a signed overflow throws OverflowException. Without it, the
                // product wraps, so long.MaxValue * 2 gives -2.
                product = isChecked ? checked(first * second) : first * second;
            }

            return new blg(product);
        }

        public static bld mal(bld operand)
        {
            // Bitwise complement: ~x equals -x - 1, so 5 becomes -6.
            return new blg(~operand.__n9da50fdb50ac732b6b5cdcfc());
        }

        public static bld mam(bld left, bld right, bool isUnsigned)
        {
            long quotient;
            if (isUnsigned)
            {
                ulong dividend = left.__ncb534f18951b57212c52264b();
                ulong divisor = right.__ncb534f18951b57212c52264b();
                // A zero divisor throws DivideByZeroException. A quotient above long.MaxValue
                // keeps its bits and is stored as a negative long.
                quotient = (long)(dividend / divisor);
            }
            else
            {
                long dividend = left.__n9da50fdb50ac732b6b5cdcfc();
                long divisor = right.__n9da50fdb50ac732b6b5cdcfc();
                // Integer division truncates toward zero, so -7 / 2 gives -3. A zero divisor
                // throws DivideByZeroException. long.MinValue / -1 throws OverflowException.
                quotient = dividend / divisor;
            }

            return new blg(quotient);
        }

        public override float __nec7a9376f1a603f8a2cbce83()
        {
            return mab;
        }

        public override long __n9da50fdb50ac732b6b5cdcfc()
        {
            return mab;
        }

        public static bld man(bld left, bld right)
        {
            long first = left.__n9da50fdb50ac732b6b5cdcfc();
            long second = right.__n9da50fdb50ac732b6b5cdcfc();
            return new blg(first ^ second);
        }

        public static bld mao(bld operand)
        {
            long number = operand.__n9da50fdb50ac732b6b5cdcfc();
            // Outside a checked context, negating long.MinValue gives long.MinValue again.
            return new blg(-number);
        }

        public static bld maq(bld operand, bld shift)
        {
            long number = operand.__n9da50fdb50ac732b6b5cdcfc();
            int count = shift.__n21dc7d8353d73c4b0ce092b4();
            // The left shift masks the count to six bits as well. Bits shifted past bit 63 are
            // lost, so 1 << 63 gives long.MinValue.
            return new blg(number << (count & 63));
        }

        public override int __n21dc7d8353d73c4b0ce092b4()
        {
            return (int)mab;
        }

        public override unsafe void* __n77a358f2ab37243954d1416a()
        {
            nint pointer = __nc20449458f8f79e7cf0bddbd();
            return pointer.ToPointer();
        }

        public blg(long value)
        {
            mab = value;
        }
    }

    private sealed partial class blh : ble
    {
        private float value;

        public override bld __na6b9a5c2d925a48f2c21ce95()
        {
            // Returns a new holder with the same value, so later writes through
            // __n13f7afff330bebd58ae77284 on either instance do not affect the other.
            return new blh(value);
        }

        public override object __nb711421dfc777a0e4a628b70()
        {
            return value;
        }

        public static bld mas(bld left, bld right, bool isChecked, bool isUnsigned)
        {
            bld firstSource = isUnsigned ? left.__n530326616293180a56dab661() : left;
            float first = firstSource.__nec7a9376f1a603f8a2cbce83();
            bld secondSource = isUnsigned ? right.__n530326616293180a56dab661() : right;
            float second = secondSource.__nec7a9376f1a603f8a2cbce83();
            // Float arithmetic never throws on overflow. Results past float.MaxValue become
            // infinity.
            return new blh(first * second);
        }

        public static bld mat(bld left, bld right, bool isUnsigned)
        {
            bld firstSource = isUnsigned ? left.__n530326616293180a56dab661() : left;
            float first = firstSource.__nec7a9376f1a603f8a2cbce83();
            bld secondSource = isUnsigned ? right.__n530326616293180a56dab661() : right;
            float second = secondSource.__nec7a9376f1a603f8a2cbce83();
            // Float division by zero does not throw. It gives an infinity, or NaN for 0/0.
            return new blh(first / second);
        }

        public override nuint __n74194f11f22569500742f21f()
        {
            ulong bits;
            // On a 64-bit process the value is converted through ulong. On a 32-bit process it is
            // converted through uint, so it fits the narrower pointer width.
            if (IntPtr.Size != 4)
            {
                bits = (ulong)value;
            }
            else
            {
                bits = (uint)value;
            }

            return new UIntPtr(bits);
        }

        public override ushort __nc6b9e12a8d338e128257f263()
        {
            return (ushort)value;
        }

        public static bld mau(bld operand)
        {
            float number = operand.__nec7a9376f1a603f8a2cbce83();
            return new blh(-number);
        }

        public static bld mav(bld left, bld right, bool isChecked, bool isUnsigned)
        {
            bld firstSource = isUnsigned ? left.__n530326616293180a56dab661() : left;
            float first = firstSource.__nec7a9376f1a603f8a2cbce83();
            bld secondSource = isUnsigned ? right.__n530326616293180a56dab661() : right;
            float second = secondSource.__nec7a9376f1a603f8a2cbce83();
            return new blh(first - second);
        }

        public override double __n2f3b6023c8231b2b50c5e8ba()
        {
            return value;
        }

        public override bool __n0a8e76f4d8c0d71c2d98183b()
        {
            // Convert.ToBoolean gives true for any nonzero value, and for NaN.
            return Convert.ToBoolean(value);
        }

        public override int __n21dc7d8353d73c4b0ce092b4()
        {
            return (int)value;
        }

        public override char __n47973ed5af2ea427de8b5307()
        {
            // Going through ushort first fixes the truncation to 16 bits before the value becomes
            // a UTF-16 code unit.
            return (char)(ushort)value;
        }

        public static bld maw(bld left, bld right, bool isUnsigned)
        {
            bld firstSource = isUnsigned ? left.__n530326616293180a56dab661() : left;
            float first = firstSource.__nec7a9376f1a603f8a2cbce83();
            bld secondSource = isUnsigned ? right.__n530326616293180a56dab661() : right;
            float second = secondSource.__nec7a9376f1a603f8a2cbce83();

            int result;
            // Every comparison involving NaN is false, so a NaN on either side falls through to 2
            // (less).
            if (first == second)
            {
                result = 8;
            }
            else if (first > second)
            {
                result = 16;
            }
            else
            {
                result = 2;
            }

            return new blf(result);
        }

        public override ulong __ncb534f18951b57212c52264b()
        {
            return (ulong)value;
        }

        public override object __n56d3bcdd8eb8b6b654a4fa41(Type targetType, bool isUnsigned)
        {
            if (targetType == typeof(nint))
            {
                // A NaN, an infinity, or a value outside the long range throws OverflowException
                // here instead of producing an undefined pointer value.
                long signedBits = checked((long)value);
                return new IntPtr(signedBits);
            }

            if (targetType == typeof(nuint))
            {
                // Negative values and NaN throw OverflowException. A fraction is truncated, so
                // 3.9f gives 3.
                ulong unsignedBits = checked((ulong)value);
                return new UIntPtr(unsignedBits);
            }

            switch (Type.GetTypeCode(targetType))
            {
                case TypeCode.SByte:
                    if (!isUnsigned)
                    {
                        return checked((sbyte)value);
                    }
                    else
                    {
                        // In the unsigned case the value must first fit in a uint, so a negative
                        // float throws. The value must then fit in sbyte, which leaves only 0
                        // through 127. For example, 200f throws at the second step.
                        uint widened = checked((uint)value);
                        return checked((sbyte)widened);
                    }
                case TypeCode.Byte:
                    return checked((byte)value);
                case TypeCode.Int16:
                    if (!isUnsigned)
                    {
                        return checked((short)value);
                    }
                    else
                    {
                        // Same two-step rule as for sbyte, so only 0 through 32767 succeed.
                        uint widened = checked((uint)value);
                        return checked((short)widened);
                    }
                case TypeCode.UInt16:
                    return checked((ushort)value);
                case TypeCode.Int32:
                    return checked((int)value);
                case TypeCode.UInt32:
                    return checked((uint)value);
                case TypeCode.Int64:
                    return checked((long)value);
                case TypeCode.UInt64:
                    return checked((ulong)value);
            }

            // Any target not listed above throws ArgumentException. This includes Single,
            // Double and Boolean.
            throw new ArgumentException();
        }

        public override short __nbc6ff565f698135608b8d0e0()
        {
            return (short)value;
        }

        public override float __nec7a9376f1a603f8a2cbce83()
        {
            return value;
        }

        public static bld may(bld left, bld right, bool isChecked, bool isUnsigned)
        {
            bld firstSource = isUnsigned ? left.__n530326616293180a56dab661() : left;
            float first = firstSource.__nec7a9376f1a603f8a2cbce83();
            bld secondSource = isUnsigned ? right.__n530326616293180a56dab661() : right;
            float second = secondSource.__nec7a9376f1a603f8a2cbce83();
            return new blh(first + second);
        }

        public override uint __n00d0cba9f0e21821244397f3()
        {
            return (uint)value;
        }

        public override TypeCode __nb0fd3983c81ef155b47ed1d8()
        {
            return TypeCode.Single;
        }

        public override void __n13f7afff330bebd58ae77284(object boxed)
        {
            // Convert.ToSingle accepts any IConvertible, so boxed integers or strings are also
            // converted. A null converts to 0.
            value = Convert.ToSingle(boxed);
        }

        public override nint __nc20449458f8f79e7cf0bddbd()
        {
            long bits;
            if (IntPtr.Size != 4)
            {
                // Same pointer-width split: long on 64-bit processes and int on 32-bit ones. The
                // unchecked cast gives an unspecified result for NaN or out-of-range values.
                bits = (long)value;
            }
            else
            {
                bits = (int)value;
            }

            return new IntPtr(bits);
        }

        public override byte __n7efe1ce1b8f0da5e538c84af()
        {
            return (byte)value;
        }

        public override sbyte __nb12be4547dd661bdddfc69d5()
        {
            return (sbyte)value;
        }

        public override long __n9da50fdb50ac732b6b5cdcfc()
        {
            return (long)value;
        }
    }

    private sealed partial class bli : ble
    {
        private double maz;

        public static bld mba(bld left, bld right, bool isChecked, bool isUnsigned)
        {
            bld firstSource = isUnsigned ? left.__n530326616293180a56dab661() : left;
            double first = firstSource.__n2f3b6023c8231b2b50c5e8ba();
            bld secondSource = isUnsigned ? right.__n530326616293180a56dab661() : right;
            double second = secondSource.__n2f3b6023c8231b2b50c5e8ba();
            // Double arithmetic follows IEEE rules. Overflow gives infinity rather than an
            // exception.
            return new bli(first * second);
        }

        public override int __n21dc7d8353d73c4b0ce092b4()
        {
            return (int)maz;
        }

        public override void __n13f7afff330bebd58ae77284(object boxed)
        {
            // The unboxing cast needs a boxed double exactly. A boxed float or int throws
            // InvalidCastException, and a null throws NullReferenceException.
            maz = (double)boxed;
        }

        public override nuint __n74194f11f22569500742f21f()
        {
            ulong bits;
            if (IntPtr.Size == 4)
            {
                // On a 32-bit process the value goes through uint. On a 64-bit process it goes
                // through ulong.
                bits = (uint)maz;
            }
            else
            {
                bits = (ulong)maz;
            }

            return new UIntPtr(bits);
        }

        public override ushort __nc6b9e12a8d338e128257f263()
        {
            return (ushort)maz;
        }

        public override ulong __ncb534f18951b57212c52264b()
        {
            return (ulong)maz;
        }

        public override double __n2f3b6023c8231b2b50c5e8ba()
        {
            return maz;
        }

        public override uint __n00d0cba9f0e21821244397f3()
        {
            return (uint)maz;
        }

        public static bld mbb(bld left, bld right, bool isChecked, bool isUnsigned)
        {
            bld firstSource = isUnsigned ? left.__n530326616293180a56dab661() : left;
            double first = firstSource.__n2f3b6023c8231b2b50c5e8ba();
            bld secondSource = isUnsigned ? right.__n530326616293180a56dab661() : right;
            double second = secondSource.__n2f3b6023c8231b2b50c5e8ba();
            return new bli(first - second);
        }

        public static bld mbc(bld operand)
        {
            double number = operand.__n2f3b6023c8231b2b50c5e8ba();
            return new bli(-number);
        }

        public override sbyte __nb12be4547dd661bdddfc69d5()
        {
            return (sbyte)maz;
        }

        public override bool __n0a8e76f4d8c0d71c2d98183b()
        {
            return Convert.ToBoolean(maz);
        }

        public override TypeCode __nb0fd3983c81ef155b47ed1d8()
        {
            return TypeCode.Double;
        }

        public override short __nbc6ff565f698135608b8d0e0()
        {
            return (short)maz;
        }

        public override nint __nc20449458f8f79e7cf0bddbd()
        {
            long bits;
            if (IntPtr.Size != 4)
            {
                bits = (long)maz;
            }
            else
            {
                bits = (int)maz;
            }

            return new IntPtr(bits);
        }

        public override bld __na6b9a5c2d925a48f2c21ce95()
        {
            return new bli(maz);
        }
    }
}
