using System;
using System.Reflection;

public partial class bki
{
    private sealed partial class bli : bki.ble
    {
        /// <summary>
        /// Divides two values as doubles. When isUnsigned is set, each operand first passes through
        /// __n530326616293180a56dab661. Division by zero raises no exception: 1/0 gives +Infinity
        /// and 0/0 gives NaN, and either is wrapped as it stands.
        /// </summary>
        public static bki.bld mbd(bki.bld left, bki.bld right, bool isUnsigned)
        {
            bki.bld dividend = isUnsigned ? left.__n530326616293180a56dab661() : left;
            double numerator = dividend.__n2f3b6023c8231b2b50c5e8ba();
            bki.bld divisor = isUnsigned ? right.__n530326616293180a56dab661() : right;
            double denominator = divisor.__n2f3b6023c8231b2b50c5e8ba();
            // Both operands are already doubles, so this is floating division, not integer
            // division. 7 and 2 give 3.5, not 3.
            return new bki.bli(numerator / denominator);
        }

        public override float __nec7a9376f1a603f8a2cbce83()
        {
            // Narrowing from double. A value outside float range becomes float Infinity.
            return (float)this.maz;
        }

        public override byte __n7efe1ce1b8f0da5e538c84af()
        {
            // The cast to an integer type truncates toward zero, so 65.7 gives 65. Out-of-range
            // values follow the unchecked conversion rules, not an exception.
            return (byte)this.maz;
        }

        public override char __n47973ed5af2ea427de8b5307()
        {
            // The double is narrowed to ushort first and that ushort is reinterpreted as a char
            // code. For example, 65.0 gives 'A'.
            return (char)(ushort)this.maz;
        }

        /// <summary>
        /// Adds the two operands as doubles, so no integer overflow exception is raised here. A sum
        /// past double range becomes Infinity.
        /// </summary>
        public static bki.bld mbe(bki.bld left, bki.bld right, bool isChecked, bool isUnsigned)
        {
            bki.bld first = isUnsigned ? left.__n530326616293180a56dab661() : left;
            double firstValue = first.__n2f3b6023c8231b2b50c5e8ba();
            bki.bld second = isUnsigned ? right.__n530326616293180a56dab661() : right;
            double secondValue = second.__n2f3b6023c8231b2b50c5e8ba();
            return new bki.bli(firstValue + secondValue);
        }

        public static bki.bld mbf(bki.bld left, bki.bld right, bool isUnsigned)
        {
            bki.bld first = isUnsigned ? left.__n530326616293180a56dab661() : left;
            double firstValue = first.__n2f3b6023c8231b2b50c5e8ba();
            bki.bld second = isUnsigned ? right.__n530326616293180a56dab661() : right;
            double secondValue = second.__n2f3b6023c8231b2b50c5e8ba();
            // 8 = equal, 2 = less (or unordered), 16 = greater
            int flags;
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
            return new bki.blf(flags);
        }

        public override long __n9da50fdb50ac732b6b5cdcfc()
        {
            // Truncates toward zero: -2.9 gives -2.
            return (long)this.maz;
        }

        public override object __nb711421dfc777a0e4a628b70()
        {
            return this.maz;
        }
    }

    [Serializable]
    private sealed partial class blj : bki.ble
    {
        public override bki.bld __na6b9a5c2d925a48f2c21ce95()
        {
            return new bki.blj(this.mbg);
        }

        public override bool __n0a8e76f4d8c0d71c2d98183b()
        {
            // The flag is true for any non-null string, including an empty one.
            return this.mbg != null;
        }

        public override string ToString()
        {
            return this.mbg;
        }

        public override void __n13f7afff330bebd58ae77284(object value)
        {
            // Null is kept as null rather than turned into an empty string, so the null check
            // below still reports false.
            this.mbg = value == null ? null : Convert.ToString(value);
        }

        public override object __nb711421dfc777a0e4a628b70()
        {
            return this.mbg;
        }

        public override TypeCode __nb0fd3983c81ef155b47ed1d8()
        {
            return TypeCode.Object;
        }

        public override Type __n505f60f28ec8cd658fc879ab()
        {
            return typeof(string);
        }

        private string mbg;
    }

    [Serializable]
    private sealed class blk : bki.bld
    {
        public override int __n21dc7d8353d73c4b0ce092b4()
        {
            return this.value;
        }

        public override byte __n7efe1ce1b8f0da5e538c84af()
        {
            return (byte)this.value;
        }

        public override bki.bld __na6b9a5c2d925a48f2c21ce95()
        {
            return new bki.blk(this.value);
        }

        public override ushort __nc6b9e12a8d338e128257f263()
        {
            // Negative shorts wrap when cast: -1 gives 65535 here.
            return (ushort)this.value;
        }

        public blk(short initial)
        {
            this.value = initial;
        }

        public override Type __n505f60f28ec8cd658fc879ab()
        {
            return typeof(short);
        }

        public override sbyte __nb12be4547dd661bdddfc69d5()
        {
            return (sbyte)this.value;
        }

        public override bki.ble __n8a4572e1efabc9f2251f564f()
        {
            return new bki.blf(this.__n21dc7d8353d73c4b0ce092b4());
        }

        public override void __n13f7afff330bebd58ae77284(object value)
        {
            // Convert.ToInt16 gives 0 for null. It throws OverflowException for values outside
            // -32768..32767 and FormatException for text that is not a number.
            this.value = Convert.ToInt16(value);
        }

        public override object __nb711421dfc777a0e4a628b70()
        {
            return this.value;
        }

        public override uint __n00d0cba9f0e21821244397f3()
        {
            // A negative short is sign-extended before the cast, so -1 gives 4294967295.
            return (uint)this.value;
        }

        public override short __nbc6ff565f698135608b8d0e0()
        {
            return this.value;
        }

        private short value;
    }

    [Serializable]
    private sealed partial class bll : bki.bld
    {
        public override bki.ble __n8a4572e1efabc9f2251f564f()
        {
            return new bki.blf(this.__n21dc7d8353d73c4b0ce092b4());
        }

        public override void __n13f7afff330bebd58ae77284(object value)
        {
            // Convert.ToUInt16 throws OverflowException for negatives or for values above 65535.
            this.mbi = Convert.ToUInt16(value);
        }

        public override bki.bld __na6b9a5c2d925a48f2c21ce95()
        {
            return new bki.bll(this.mbi);
        }

        public override short __nbc6ff565f698135608b8d0e0()
        {
            // Values above 32767 wrap to negatives: 65535 gives -1.
            return (short)this.mbi;
        }

        public override sbyte __nb12be4547dd661bdddfc69d5()
        {
            return (sbyte)this.mbi;
        }

        public override int __n21dc7d8353d73c4b0ce092b4()
        {
            return this.mbi;
        }

        public override Type __n505f60f28ec8cd658fc879ab()
        {
            return typeof(ushort);
        }

        public override uint __n00d0cba9f0e21821244397f3()
        {
            return this.mbi;
        }

        public override byte __n7efe1ce1b8f0da5e538c84af()
        {
            return (byte)this.mbi;
        }

        public override object __nb711421dfc777a0e4a628b70()
        {
            return this.mbi;
        }

        public override ushort __nc6b9e12a8d338e128257f263()
        {
            return this.mbi;
        }

        private ushort mbi;
    }

    [Serializable]
    private sealed partial class blm : bki.bld
    {
        public override bki.bld __na6b9a5c2d925a48f2c21ce95()
        {
            return new bki.blm(this.mbj);
        }

        public override void __n13f7afff330bebd58ae77284(object value)
        {
            // Convert.ToBoolean gives false for null. Text must read "True" or "False", ignoring
            // case.
            this.mbj = Convert.ToBoolean(value);
        }

        public override int __n21dc7d8353d73c4b0ce092b4()
        {
            // True maps to 1 and false to 0, and the int-based wrapper is built from that number.
            return this.mbj ? 1 : 0;
        }

        public override bki.ble __n8a4572e1efabc9f2251f564f()
        {
            return new bki.blf(this.__n21dc7d8353d73c4b0ce092b4());
        }

        public override object __nb711421dfc777a0e4a628b70()
        {
            return this.mbj;
        }

        private bool mbj;
    }

    [Serializable]
    private sealed partial class bln : bki.bld
    {
        public override uint __n00d0cba9f0e21821244397f3()
        {
            return this.mbk;
        }

        public override ushort __nc6b9e12a8d338e128257f263()
        {
            return this.mbk;
        }

        public override sbyte __nb12be4547dd661bdddfc69d5()
        {
            return (sbyte)this.mbk;
        }

        public override int __n21dc7d8353d73c4b0ce092b4()
        {
            return this.mbk;
        }

        public override short __nbc6ff565f698135608b8d0e0()
        {
            return (short)this.mbk;
        }

        public override object __nb711421dfc777a0e4a628b70()
        {
            return this.mbk;
        }

        public override byte __n7efe1ce1b8f0da5e538c84af()
        {
            return (byte)this.mbk;
        }

        public override bki.ble __n8a4572e1efabc9f2251f564f()
        {
            return new bki.blf(this.__n21dc7d8353d73c4b0ce092b4());
        }

        public override bki.bld __na6b9a5c2d925a48f2c21ce95()
        {
            return new bki.bln(this.mbk);
        }

        public override Type __n505f60f28ec8cd658fc879ab()
        {
            return typeof(char);
        }

        public override void __n13f7afff330bebd58ae77284(object value)
        {
            // Convert.ToChar throws for null-free values that are out of range, such as a negative
            // number.
            this.mbk = Convert.ToChar(value);
        }

        private char mbk;
    }

    [Serializable]
    private sealed class blo : bki.bld
    {
        public override Type __n505f60f28ec8cd658fc879ab()
        {
            return typeof(byte);
        }

        public override byte __n7efe1ce1b8f0da5e538c84af()
        {
            return this.value;
        }

        public override void __n13f7afff330bebd58ae77284(object value)
        {
            // Convert.ToByte throws OverflowException outside 0..255.
            this.value = Convert.ToByte(value);
        }

        public override sbyte __nb12be4547dd661bdddfc69d5()
        {
            // Bytes above 127 wrap when cast: 255 gives -1.
            return (sbyte)this.value;
        }

        public override bki.ble __n8a4572e1efabc9f2251f564f()
        {
            return new bki.blf(this.__n21dc7d8353d73c4b0ce092b4());
        }

        public override uint __n00d0cba9f0e21821244397f3()
        {
            return this.value;
        }

        public override short __nbc6ff565f698135608b8d0e0()
        {
            return this.value;
        }

        public override ushort __nc6b9e12a8d338e128257f263()
        {
            return this.value;
        }

        public override object __nb711421dfc777a0e4a628b70()
        {
            return this.value;
        }

        public override bki.bld __na6b9a5c2d925a48f2c21ce95()
        {
            return new bki.blo(this.value);
        }

        public override int __n21dc7d8353d73c4b0ce092b4()
        {
            return this.value;
        }

        public blo(byte initial)
        {
            this.value = initial;
        }

        private byte value;
    }

    [Serializable]
    private sealed partial class blp : bki.bld
    {
        public override object __nb711421dfc777a0e4a628b70()
        {
            return this.mbm;
        }

        public override int __n21dc7d8353d73c4b0ce092b4()
        {
            return this.mbm;
        }

        public override bki.ble __n8a4572e1efabc9f2251f564f()
        {
            return new bki.blf(this.__n21dc7d8353d73c4b0ce092b4());
        }

        public override void __n13f7afff330bebd58ae77284(object value)
        {
            // Convert.ToSByte throws OverflowException outside -128..127.
            this.mbm = Convert.ToSByte(value);
        }

        public override uint __n00d0cba9f0e21821244397f3()
        {
            // A negative sbyte is sign-extended, so -1 gives 4294967295.
            return (uint)this.mbm;
        }

        public override bki.bld __na6b9a5c2d925a48f2c21ce95()
        {
            return new bki.blp(this.mbm);
        }

        public override short __nbc6ff565f698135608b8d0e0()
        {
            return this.mbm;
        }

        public override ushort __nc6b9e12a8d338e128257f263()
        {
            return (ushort)this.mbm;
        }

        public override byte __n7efe1ce1b8f0da5e538c84af()
        {
            // The bit pattern is kept: -1 gives 255.
            return (byte)this.mbm;
        }

        public override sbyte __nb12be4547dd661bdddfc69d5()
        {
            return this.mbm;
        }

        public override Type __n505f60f28ec8cd658fc879ab()
        {
            return typeof(sbyte);
        }

        private sbyte mbm;
    }

    [Serializable]
    private sealed class blq : bki.bld
    {
        public override Type __n505f60f28ec8cd658fc879ab()
        {
            return typeof(uint);
        }

        public override bki.bld __na6b9a5c2d925a48f2c21ce95()
        {
            return new bki.blq(this.value);
        }

        public override uint __n00d0cba9f0e21821244397f3()
        {
            return this.value;
        }

        public override int __n21dc7d8353d73c4b0ce092b4()
        {
            // Values above int.MaxValue wrap: 4294967295 gives -1.
            return (int)this.value;
        }

        public override short __nbc6ff565f698135608b8d0e0()
        {
            return (short)this.value;
        }

        public override sbyte __nb12be4547dd661bdddfc69d5()
        {
            return (sbyte)this.value;
        }

        public override object __nb711421dfc777a0e4a628b70()
        {
            return this.value;
        }

        public override void __n13f7afff330bebd58ae77284(object value)
        {
            // Convert.ToUInt32 throws OverflowException for negatives.
            this.value = Convert.ToUInt32(value);
        }

        public override bki.ble __n8a4572e1efabc9f2251f564f()
        {
            return new bki.blf(this.__n21dc7d8353d73c4b0ce092b4());
        }

        public override ushort __nc6b9e12a8d338e128257f263()
        {
            return (ushort)this.value;
        }

        public override byte __n7efe1ce1b8f0da5e538c84af()
        {
            return (byte)this.value;
        }

        public blq(uint initial)
        {
            this.value = initial;
        }

        private uint value;
    }

    [Serializable]
    private sealed class blr : bki.bld
    {
        public override bki.ble __n8a4572e1efabc9f2251f564f()
        {
            // Widens through the long getter, so values above long.MaxValue arrive negative.
            // ulong.MaxValue becomes -1.
            return new bki.blg(this.__n9da50fdb50ac732b6b5cdcfc());
        }

        public override void __n13f7afff330bebd58ae77284(object value)
        {
            // Convert.ToUInt64 throws OverflowException for negative input.
            this.value = Convert.ToUInt64(value);
        }

        public override bki.bld __na6b9a5c2d925a48f2c21ce95()
        {
            return new bki.blr(this.value);
        }

        public override int __n21dc7d8353d73c4b0ce092b4()
        {
            // Keeps only the low 32 bits: 4294967296 gives 0.
            return (int)this.value;
        }

        public override sbyte __nb12be4547dd661bdddfc69d5()
        {
            return (sbyte)this.value;
        }

        public override ulong __ncb534f18951b57212c52264b()
        {
            return this.value;
        }

        public override byte __n7efe1ce1b8f0da5e538c84af()
        {
            return (byte)this.value;
        }

        public override ushort __nc6b9e12a8d338e128257f263()
        {
            return (ushort)this.value;
        }

        public override short __nbc6ff565f698135608b8d0e0()
        {
            return (short)this.value;
        }

        public override uint __n00d0cba9f0e21821244397f3()
        {
            return (uint)this.value;
        }

        public override long __n9da50fdb50ac732b6b5cdcfc()
        {
            // Reinterprets the bits in unchecked form: 9223372036854775808 gives long.MinValue.
            return (long)this.value;
        }

        public override object __nb711421dfc777a0e4a628b70()
        {
            return this.value;
        }

        public blr(ulong initial)
        {
            this.value = initial;
        }

        private ulong value;
    }

    [Serializable]
    private sealed class bls : bki.ble
    {
        /// <summary>
        /// Compares by reference only, through the == operator on object. Two separately boxed
        /// equal numbers are different references and give 2.
        /// </summary>
        public static bki.bld mbq(bki.bld left, bki.bld right)
        {
            object first = left.__nb711421dfc777a0e4a628b70();
            object second = right.__nb711421dfc777a0e4a628b70();
            // 8 = same reference, 16 = second is null, 2 = otherwise
            int flags;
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
            return new bki.blf(flags);
        }

        public override bki.bld __na6b9a5c2d925a48f2c21ce95()
        {
            return new bki.bls(this.value);
        }

        public override Type __n505f60f28ec8cd658fc879ab()
        {
            return typeof(object);
        }

        /// <summary>
        /// Stores the given reference as it is, with no conversion; null is accepted.
        /// </summary>
        public override void __n13f7afff330bebd58ae77284(object value)
        {
            this.value = value;
        }

        public override TypeCode __nb0fd3983c81ef155b47ed1d8()
        {
            return TypeCode.Object;
        }

        public override object __nb711421dfc777a0e4a628b70()
        {
            return this.value;
        }

        public override bool __n0a8e76f4d8c0d71c2d98183b()
        {
            return this.value != null;
        }

        public bls(object initial)
        {
            this.value = initial;
        }

        private object value;
    }

    [Serializable]
    private sealed partial class blt : bki.ble
    {
        public override ushort __nc6b9e12a8d338e128257f263()
        {
            return this.mbs.__nc6b9e12a8d338e128257f263();
        }

        public override byte __n7efe1ce1b8f0da5e538c84af()
        {
            return this.mbs.__n7efe1ce1b8f0da5e538c84af();
        }

        public override bool __n0a8e76f4d8c0d71c2d98183b()
        {
            return this.mbt != null;
        }

        public override sbyte __nb12be4547dd661bdddfc69d5()
        {
            return this.mbs.__nb12be4547dd661bdddfc69d5();
        }

        public override bki.bld __na6b9a5c2d925a48f2c21ce95()
        {
            // The copy is built from the same mbt object and the same mbr type, so both holders
            // refer to one boxed pointer.
            return new bki.blt(this.mbt, this.mbr);
        }

        public override short __nbc6ff565f698135608b8d0e0()
        {
            return this.mbs.__nbc6ff565f698135608b8d0e0();
        }

        public override Type __n505f60f28ec8cd658fc879ab()
        {
            return this.mbr;
        }

        public static bki.bld mbu(bki.bld left, bki.bld right, bool isUnsigned)
        {
            // The pointer operand is taken from left if it is a blt, otherwise right is cast to
            // blt. If neither side is a blt, the cast throws InvalidCastException.
            bki.blt pointer = (left as bki.blt) ?? (bki.blt)right;
            // 8 = equal, 2 = less, 16 = greater
            int flags;
            // The pointer's type code picks the width. UInt32 compares 32 bits; any other code
            // compares all 64 bits.
            if (pointer.__nb0fd3983c81ef155b47ed1d8() == TypeCode.UInt32)
            {
                if (isUnsigned)
                {
                    // With isUnsigned, the high bit counts as magnitude. 0xFFFFFFFF is greater
                    // than 1 here, but as signed ints it is -1 and is less.
                    uint first = left.__n00d0cba9f0e21821244397f3();
                    uint second = right.__n00d0cba9f0e21821244397f3();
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
                    int first = left.__n21dc7d8353d73c4b0ce092b4();
                    int second = right.__n21dc7d8353d73c4b0ce092b4();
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
                ulong first = left.__ncb534f18951b57212c52264b();
                ulong second = right.__ncb534f18951b57212c52264b();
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
                long first = left.__n9da50fdb50ac732b6b5cdcfc();
                long second = right.__n9da50fdb50ac732b6b5cdcfc();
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
            return new bki.blf(flags);
        }

        /// <summary>
        /// Pointer.Unbox expects mbt to be a boxed System.Reflection.Pointer. Any other object
        /// makes it throw ArgumentException.
        /// </summary>
        public override unsafe void* __n77a358f2ab37243954d1416a()
        {
            return Pointer.Unbox(this.mbt);
        }

        public override object __n56d3bcdd8eb8b6b654a4fa41(Type targetType, bool flag)
        {
            return this.mbs.__n56d3bcdd8eb8b6b654a4fa41(targetType, flag);
        }

        public override object __nb711421dfc777a0e4a628b70()
        {
            return this.mbt;
        }

        public override int __n21dc7d8353d73c4b0ce092b4()
        {
            return this.mbs.__n21dc7d8353d73c4b0ce092b4();
        }

        public override double __n2f3b6023c8231b2b50c5e8ba()
        {
            return this.mbs.__n2f3b6023c8231b2b50c5e8ba();
        }

        private Type mbr;

        private bki.bld mbs;

        private object mbt;
    }
}
