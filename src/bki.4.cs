public partial class bki
{
    private sealed partial class bmb : bki.blw
    {
        public override void __n13f7afff330bebd58ae77284(object a)
        {
            // The incoming value is converted to the array's element type because Array.SetValue
            // rejects a boxed value of another type, for example a boxed int stored into a long[].
            // Convert throws OverflowException when the value does not fit, for instance 300 into
            // a byte element.
            System.Type elementType = mch.GetType().GetElementType();
            switch (System.Type.GetTypeCode(elementType))
            {
                case System.TypeCode.Char:
                    a = System.Convert.ToChar(a);
                    break;
                case System.TypeCode.SByte:
                    a = System.Convert.ToSByte(a);
                    break;
                case System.TypeCode.Byte:
                    a = System.Convert.ToByte(a);
                    break;
                case System.TypeCode.Int16:
                    a = System.Convert.ToInt16(a);
                    break;
                case System.TypeCode.UInt16:
                    a = System.Convert.ToUInt16(a);
                    break;
                case System.TypeCode.Int32:
                    a = System.Convert.ToInt32(a);
                    break;
                case System.TypeCode.UInt32:
                    a = System.Convert.ToUInt32(a);
                    break;
                case System.TypeCode.Int64:
                    a = System.Convert.ToInt64(a);
                    break;
                case System.TypeCode.UInt64:
                    a = System.Convert.ToUInt64(a);
                    break;
            }
            // Element types not listed, such as float, double, bool or reference types, are passed
            // through unchanged, so they must already match the element type.
            mch.SetValue(a, mcg);
        }
    }

    private sealed partial class bmc : bki.ble
    {
        private System.Reflection.MethodBase mci;

        public override void __n13f7afff330bebd58ae77284(object a)
        {
            mci = (System.Reflection.MethodBase)a;
        }

        public override nint __nc20449458f8f79e7cf0bddbd()
        {
            // This gives the native entry point of the method held by the handle.
            // GetFunctionPointer may need the method to be compiled first.
            System.RuntimeMethodHandle methodHandle = mci.MethodHandle;
            return methodHandle.GetFunctionPointer();
        }

        public override System.Type __n505f60f28ec8cd658fc879ab()
        {
            return typeof(System.Reflection.MethodBase);
        }

        public override bki.bld __na6b9a5c2d925a48f2c21ce95()
        {
            return new bki.bmc(mci);
        }

        public override object __nb711421dfc777a0e4a628b70()
        {
            return mci;
        }

        /// <summary>
        /// This reports whether a method has been stored yet.
        /// </summary>
        public override bool __n0a8e76f4d8c0d71c2d98183b()
        {
            return mci != null;
        }
    }

    private sealed partial class bmd : bki.ble
    {
        private bki.bld mcj;

        private nint mck;

        public override nint __nc20449458f8f79e7cf0bddbd()
        {
            return mck;
        }

        public override byte __n7efe1ce1b8f0da5e538c84af()
        {
            return mcj.__n7efe1ce1b8f0da5e538c84af();
        }

        public override object __nb711421dfc777a0e4a628b70()
        {
            return mck;
        }

        public override uint __n00d0cba9f0e21821244397f3()
        {
            return mcj.__n00d0cba9f0e21821244397f3();
        }

        public override ushort __nc6b9e12a8d338e128257f263()
        {
            return mcj.__nc6b9e12a8d338e128257f263();
        }

        public override bki.bld __na6b9a5c2d925a48f2c21ce95()
        {
            return new bki.bmd(mck);
        }

        public override nuint __n74194f11f22569500742f21f()
        {
            return mcj.__n74194f11f22569500742f21f();
        }

        public override int __n21dc7d8353d73c4b0ce092b4()
        {
            return mcj.__n21dc7d8353d73c4b0ce092b4();
        }

        public override object __n56d3bcdd8eb8b6b654a4fa41(System.Type a, bool b)
        {
            return mcj.__n56d3bcdd8eb8b6b654a4fa41(a, b);
        }

        /// <summary>
        /// The wrapped pointer is kept as a 32-bit or a 64-bit numeric value, matching the pointer
        /// size, so every numeric getter can forward to it.
        /// </summary>
        private static bki.bld mcl(nint a)
        {
            if (System.IntPtr.Size == 4)
            {
                return new bki.blf(a.ToInt32());
            }
            return new bki.blg(a.ToInt64());
        }

        public override unsafe void* __n77a358f2ab37243954d1416a()
        {
            return mck.ToPointer();
        }

        public override long __n9da50fdb50ac732b6b5cdcfc()
        {
            return mcj.__n9da50fdb50ac732b6b5cdcfc();
        }

        public override sbyte __nb12be4547dd661bdddfc69d5()
        {
            return mcj.__nb12be4547dd661bdddfc69d5();
        }

        public override System.Type __n505f60f28ec8cd658fc879ab()
        {
            return typeof(nint);
        }

        public override double __n2f3b6023c8231b2b50c5e8ba()
        {
            return mcj.__n2f3b6023c8231b2b50c5e8ba();
        }

        public override ulong __ncb534f18951b57212c52264b()
        {
            return mcj.__ncb534f18951b57212c52264b();
        }

        public override void __n13f7afff330bebd58ae77284(object a)
        {
            // The cast needs a boxed nint; a boxed int or long throws InvalidCastException. The
            // numeric view is rebuilt on every set so it never goes stale.
            mck = (nint)a;
            mcj = mcl(mck);
        }

        public override short __nbc6ff565f698135608b8d0e0()
        {
            return mcj.__nbc6ff565f698135608b8d0e0();
        }

        public override float __nec7a9376f1a603f8a2cbce83()
        {
            return mcj.__nec7a9376f1a603f8a2cbce83();
        }

        public override System.TypeCode __nb0fd3983c81ef155b47ed1d8()
        {
            return mcj.__nb0fd3983c81ef155b47ed1d8();
        }
    }

    private sealed partial class bme : bki.ble
    {
        private bki.bld mcm;

        private nuint mcn;

        public override float __nec7a9376f1a603f8a2cbce83()
        {
            return mcm.__nec7a9376f1a603f8a2cbce83();
        }

        public override ulong __ncb534f18951b57212c52264b()
        {
            return mcm.__ncb534f18951b57212c52264b();
        }

        public override int __n21dc7d8353d73c4b0ce092b4()
        {
            return mcm.__n21dc7d8353d73c4b0ce092b4();
        }

        public override byte __n7efe1ce1b8f0da5e538c84af()
        {
            return mcm.__n7efe1ce1b8f0da5e538c84af();
        }

        public override long __n9da50fdb50ac732b6b5cdcfc()
        {
            return mcm.__n9da50fdb50ac732b6b5cdcfc();
        }

        public override object __nb711421dfc777a0e4a628b70()
        {
            return mcn;
        }

        public override object __n56d3bcdd8eb8b6b654a4fa41(System.Type a, bool b)
        {
            return mcm.__n56d3bcdd8eb8b6b654a4fa41(a, b);
        }

        public override bki.bld __na6b9a5c2d925a48f2c21ce95()
        {
            return new bki.bme(mcn);
        }

        public override sbyte __nb12be4547dd661bdddfc69d5()
        {
            return mcm.__nb12be4547dd661bdddfc69d5();
        }

        public override short __nbc6ff565f698135608b8d0e0()
        {
            return mcm.__nbc6ff565f698135608b8d0e0();
        }

        public override uint __n00d0cba9f0e21821244397f3()
        {
            return mcm.__n00d0cba9f0e21821244397f3();
        }

        public override System.TypeCode __nb0fd3983c81ef155b47ed1d8()
        {
            return mcm.__nb0fd3983c81ef155b47ed1d8();
        }

        public override unsafe void* __n77a358f2ab37243954d1416a()
        {
            return mcn.ToPointer();
        }

        public override nint __nc20449458f8f79e7cf0bddbd()
        {
            return mcm.__nc20449458f8f79e7cf0bddbd();
        }

        /// <summary>
        /// On 32-bit the unsigned value is reinterpreted as int, so 0xFFFFFFFF is held as -1. On
        /// 64-bit the value is reinterpreted as long in the same way.
        /// </summary>
        private static bki.bld mco(nuint a)
        {
            if (System.IntPtr.Size == 4)
            {
                uint value = a.ToUInt32();
                return new bki.blf((int)value);
            }
            ulong longValue = a.ToUInt64();
            return new bki.blg((long)longValue);
        }

        public override nuint __n74194f11f22569500742f21f()
        {
            return mcn;
        }

        public override void __n13f7afff330bebd58ae77284(object a)
        {
            // The cast needs a boxed nuint; the numeric view is rebuilt in step with the stored
            // value.
            mcn = (nuint)a;
            mcm = mco(mcn);
        }

        public override double __n2f3b6023c8231b2b50c5e8ba()
        {
            return mcm.__n2f3b6023c8231b2b50c5e8ba();
        }

        public override ushort __nc6b9e12a8d338e128257f263()
        {
            return mcm.__nc6b9e12a8d338e128257f263();
        }
    }

    private sealed partial class bmf : bki.ble
    {
        private bki.bld mcp;

        private System.Enum mcq;

        public override short __nbc6ff565f698135608b8d0e0()
        {
            return mcp.__nbc6ff565f698135608b8d0e0();
        }

        /// <summary>
        /// The pointer-sized result is built from the 32-bit or the 64-bit getter, chosen to match
        /// the platform pointer size.
        /// </summary>
        public override nint __nc20449458f8f79e7cf0bddbd()
        {
            long value;
            if (System.IntPtr.Size == 4)
            {
                value = __n21dc7d8353d73c4b0ce092b4();
            }
            else
            {
                value = __n9da50fdb50ac732b6b5cdcfc();
            }
            return new System.IntPtr(value);
        }

        /// <summary>
        /// On 32-bit the unsigned 32-bit getter is used, so the value is zero-extended rather than
        /// sign-extended.
        /// </summary>
        public override nuint __n74194f11f22569500742f21f()
        {
            ulong value;
            if (System.IntPtr.Size != 4)
            {
                value = __ncb534f18951b57212c52264b();
            }
            else
            {
                value = __n00d0cba9f0e21821244397f3();
            }
            return new System.UIntPtr(value);
        }

        public override sbyte __nb12be4547dd661bdddfc69d5()
        {
            return mcp.__nb12be4547dd661bdddfc69d5();
        }

        public override long __n9da50fdb50ac732b6b5cdcfc()
        {
            return mcp.__n9da50fdb50ac732b6b5cdcfc();
        }

        public override object __n56d3bcdd8eb8b6b654a4fa41(System.Type a, bool b)
        {
            return mcp.__n56d3bcdd8eb8b6b654a4fa41(a, b);
        }

        public override void __n13f7afff330bebd58ae77284(object a)
        {
            // A null value is rejected before the cast, so mcq and mcp are always set together.
            if (a == null)
            {
                throw new System.ArgumentException();
            }
            mcq = (System.Enum)a;
            mcp = mcr(mcq);
        }

        public override float __nec7a9376f1a603f8a2cbce83()
        {
            return mcp.__nec7a9376f1a603f8a2cbce83();
        }

        public override System.TypeCode __nb0fd3983c81ef155b47ed1d8()
        {
            return mcp.__nb0fd3983c81ef155b47ed1d8();
        }

        public override ushort __nc6b9e12a8d338e128257f263()
        {
            return mcp.__nc6b9e12a8d338e128257f263();
        }

        public override byte __n7efe1ce1b8f0da5e538c84af()
        {
            return mcp.__n7efe1ce1b8f0da5e538c84af();
        }

        public override object __nb711421dfc777a0e4a628b70()
        {
            return mcq;
        }

        public override uint __n00d0cba9f0e21821244397f3()
        {
            return mcp.__n00d0cba9f0e21821244397f3();
        }

        public override System.Type __n505f60f28ec8cd658fc879ab()
        {
            return mcq.GetType();
        }

        public override bki.bld __n530326616293180a56dab661()
        {
            return mcp.__n530326616293180a56dab661();
        }

        public override int __n21dc7d8353d73c4b0ce092b4()
        {
            return mcp.__n21dc7d8353d73c4b0ce092b4();
        }

        public override double __n2f3b6023c8231b2b50c5e8ba()
        {
            return mcp.__n2f3b6023c8231b2b50c5e8ba();
        }

        /// <summary>
        /// Unsigned types of 32 bits or fewer are widened through UInt32 and then reinterpreted, so
        /// a uint enum of 0xFFFFFFFF is held as -1. Types of 64 bits go to the 64-bit holder. Any
        /// other underlying code throws.
        /// </summary>
        private static bki.bld mcr(System.Enum a)
        {
            switch (a.GetTypeCode())
            {
                case System.TypeCode.Byte:
                case System.TypeCode.UInt16:
                case System.TypeCode.UInt32:
                    return new bki.blf((int)System.Convert.ToUInt32(a));
                case System.TypeCode.SByte:
                case System.TypeCode.Int16:
                case System.TypeCode.Int32:
                    return new bki.blf(System.Convert.ToInt32(a));
                case System.TypeCode.UInt64:
                    return new bki.blg((long)System.Convert.ToUInt64(a));
                case System.TypeCode.Int64:
                    return new bki.blg(System.Convert.ToInt64(a));
                default:
                    throw new System.InvalidOperationException();
            }
        }

        public override bki.bld __na6b9a5c2d925a48f2c21ce95()
        {
            return new bki.bmf(mcq);
        }

        public override ulong __ncb534f18951b57212c52264b()
        {
            return mcp.__ncb534f18951b57212c52264b();
        }
    }

    private sealed partial class bmg : bki.blw
    {
        private System.Type mcs;

        private nint mct;

        public override uint __n00d0cba9f0e21821244397f3()
        {
            return (uint)System.Runtime.InteropServices.Marshal.ReadInt32(mct);
        }

        public override byte __n7efe1ce1b8f0da5e538c84af()
        {
            return System.Runtime.InteropServices.Marshal.ReadByte(mct);
        }

        public override short __nbc6ff565f698135608b8d0e0()
        {
            return System.Runtime.InteropServices.Marshal.ReadInt16(mct);
        }

        public override ulong __ncb534f18951b57212c52264b()
        {
            return (ulong)System.Runtime.InteropServices.Marshal.ReadInt64(mct);
        }

        public override long __n9da50fdb50ac732b6b5cdcfc()
        {
            return System.Runtime.InteropServices.Marshal.ReadInt64(mct);
        }

        public override sbyte __nb12be4547dd661bdddfc69d5()
        {
            byte value = System.Runtime.InteropServices.Marshal.ReadByte(mct);
            return (sbyte)value;
        }

        public override ushort __nc6b9e12a8d338e128257f263()
        {
            short value = System.Runtime.InteropServices.Marshal.ReadInt16(mct);
            return (ushort)value;
        }

        public override char __n47973ed5af2ea427de8b5307()
        {
            short value = System.Runtime.InteropServices.Marshal.ReadInt16(mct);
            return (char)value;
        }

        public override System.TypeCode __nb0fd3983c81ef155b47ed1d8()
        {
            // A raw memory location reports TypeCode.Empty because the bytes at the address carry
            // no type of their own.
            return System.TypeCode.Empty;
        }

        public override bki.bld __na6b9a5c2d925a48f2c21ce95()
        {
            return new bki.bmg(mct, mcs);
        }

        /// <summary>
        /// On 32-bit only four bytes are read and zero-extended through uint, so 0xFFFFFFFF becomes
        /// 4294967295 instead of being sign-extended to -1.
        /// </summary>
        public override nuint __n74194f11f22569500742f21f()
        {
            long value;
            if (System.IntPtr.Size == 4)
            {
                int intValue = System.Runtime.InteropServices.Marshal.ReadInt32(mct);
                value = (uint)intValue;
            }
            else
            {
                value = System.Runtime.InteropServices.Marshal.ReadInt64(mct);
            }
            return new System.UIntPtr((ulong)value);
        }

        /// <summary>
        /// On 32-bit the four bytes read are sign-extended into the long, which IntPtr then accepts
        /// on that platform.
        /// </summary>
        public override nint __nc20449458f8f79e7cf0bddbd()
        {
            long value;
            if (System.IntPtr.Size != 4)
            {
                value = System.Runtime.InteropServices.Marshal.ReadInt64(mct);
            }
            else
            {
                value = System.Runtime.InteropServices.Marshal.ReadInt32(mct);
            }
            return new System.IntPtr(value);
        }

        /// <summary>
        /// The four bytes are reinterpreted, not converted: reading an int and casting it to float
        /// would turn the bit pattern 0x3F800000 into 1065353216.0 instead of 1.0.
        /// </summary>
        public override float __nec7a9376f1a603f8a2cbce83()
        {
            int value = System.Runtime.InteropServices.Marshal.ReadInt32(mct);
            byte[] bytes = System.BitConverter.GetBytes(value);
            return System.BitConverter.ToSingle(bytes, 0);
        }

        public override object __nb711421dfc777a0e4a628b70()
        {
            // PtrToStructure is only reached for value types; a reference type stored here throws
            // instead.
            if (!mcs.IsValueType)
            {
                throw new System.InvalidOperationException();
            }
            return System.Runtime.InteropServices.Marshal.PtrToStructure(mct, mcs);
        }

        public override void __n13f7afff330bebd58ae77284(object a)
        {
            if (a == null)
            {
                throw new System.ArgumentException();
            }
            // A numeric or char target, enums included, is written at the width of the stored
            // type. Any other value-type target takes the whole struct via StructureToPtr;
            // fDeleteOld is false, so nothing already at the address is released before it is
            // overwritten.
            System.TypeCode code = System.Type.GetTypeCode(mcs);
            bool typed = code >= System.TypeCode.Char && code <= System.TypeCode.Double;
            if (mcs.IsValueType && !typed)
            {
                System.Runtime.InteropServices.Marshal.StructureToPtr(a, mct, false);
                return;
            }
            // For a non-value-type target the width written comes from the runtime type of the
            // argument, not from the stored type: an int writes four bytes and a long writes
            // eight, whatever the location holds.
            switch (typed ? code : System.Type.GetTypeCode(a.GetType()))
            {
                case System.TypeCode.Char:
                    System.Runtime.InteropServices.Marshal.WriteInt16(mct, System.Convert.ToChar(a));
                    return;
                case System.TypeCode.SByte:
                    System.Runtime.InteropServices.Marshal.WriteByte(mct, (byte)System.Convert.ToSByte(a));
                    return;
                case System.TypeCode.Byte:
                    System.Runtime.InteropServices.Marshal.WriteByte(mct, System.Convert.ToByte(a));
                    return;
                case System.TypeCode.Int16:
                    System.Runtime.InteropServices.Marshal.WriteInt16(mct, System.Convert.ToInt16(a));
                    return;
                case System.TypeCode.UInt16:
                    // Unsigned values are cast to the signed type of the same width so the bits
                    // are kept; 65535 is written as (short)-1.
                    System.Runtime.InteropServices.Marshal.WriteInt16(mct, (short)System.Convert.ToUInt16(a));
                    return;
                case System.TypeCode.Int32:
                    System.Runtime.InteropServices.Marshal.WriteInt32(mct, System.Convert.ToInt32(a));
                    return;
                case System.TypeCode.UInt32:
                    System.Runtime.InteropServices.Marshal.WriteInt32(mct, (int)System.Convert.ToUInt32(a));
                    return;
                case System.TypeCode.Int64:
                    System.Runtime.InteropServices.Marshal.WriteInt64(mct, System.Convert.ToInt64(a));
                    return;
                case System.TypeCode.UInt64:
                    System.Runtime.InteropServices.Marshal.WriteInt64(mct, (long)System.Convert.ToUInt64(a));
                    return;
                case System.TypeCode.Single:
                {
                    // Single and Double are stored by bit pattern through BitConverter, so the
                    // bytes at the address match what a native float or double write would
                    // produce; Convert.ToInt32 would round the value instead.
                    byte[] bytes = System.BitConverter.GetBytes(System.Convert.ToSingle(a));
                    System.Runtime.InteropServices.Marshal.WriteInt32(mct, System.BitConverter.ToInt32(bytes, 0));
                    return;
                }
                case System.TypeCode.Double:
                {
                    byte[] bytes = System.BitConverter.GetBytes(System.Convert.ToDouble(a));
                    System.Runtime.InteropServices.Marshal.WriteInt64(mct, System.BitConverter.ToInt64(bytes, 0));
                    return;
                }
                // Types outside the listed primitives, such as bool, decimal or string, are
                // rejected rather than written.
                default:
                    throw new System.ArgumentException();
            }
        }

        public override int __n21dc7d8353d73c4b0ce092b4()
        {
            return System.Runtime.InteropServices.Marshal.ReadInt32(mct);
        }
    }
}
