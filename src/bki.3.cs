using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Reflection;
#pragma warning disable 1591, 0419, 1574
public partial class bki {
  private sealed partial class blt : ble {
    /// <summary>
    /// A null value becomes address zero. A 4-byte process stores the address in blf as Int32, and
    /// any other size stores it in blg as Int64.
    /// </summary>
    private unsafe static bld mbv(object value) {
      var pointer = value == null ? IntPtr.Zero : new IntPtr(Pointer.Unbox(value));
      switch (System.IntPtr.Size) {
      case 4:
        return new blf(pointer.ToInt32());
      default:
        return new blg(pointer.ToInt64());}
    }
    public static unsafe bld mbw(bld left, bld right, bool isChecked, bool isUnsigned) {
      var leftUInt = default(uint); var longResult = default(long); var pointerValue = default(blt); var rightInt = default(int);
      var rightUInt = default(uint); var intResult = default(int); var leftULong = default(ulong); var leftInt = default(int); var rightLong = default(long); var pointer = default(IntPtr);
      // Whichever operand is a blt sets the pointer width and the pointer type of the result. The
      // other operand may be any bld, read as a plain integer.
      pointerValue = left is blt ? (blt)left : (bki.blt)right;
      switch (pointerValue.__nb0fd3983c81ef155b47ed1d8()) {
      case System.TypeCode.UInt32:
        if(isUnsigned) {
          leftUInt = (left).__n00d0cba9f0e21821244397f3();
          rightUInt = (right).__n00d0cba9f0e21821244397f3();
          // A 32-bit unsigned difference wraps and is then cast to int. For example, 1 - 2 gives
          // 0xFFFFFFFF, which becomes -1. With isChecked it throws OverflowException instead.
          intResult = (int)(isChecked == false ? leftUInt - rightUInt : checked(leftUInt - rightUInt));
        } else {
          leftInt = (left).__n21dc7d8353d73c4b0ce092b4();
          rightInt = (right).__n21dc7d8353d73c4b0ce092b4();
          intResult = isChecked == false ? leftInt - rightInt : checked(leftInt - rightInt);
        }
        pointer = new IntPtr(intResult);
        // The result is boxed again as a pointer of the operand's pointer type, so arithmetic
        // keeps the pointer type.
        return new blt((Pointer.Box(pointer.ToPointer(), pointerValue.__n505f60f28ec8cd658fc879ab())), (pointerValue).__n505f60f28ec8cd658fc879ab());
      default:
        if(isUnsigned) {
          leftULong = (left).__ncb534f18951b57212c52264b();
          var rightULong = (right).__ncb534f18951b57212c52264b();
          // The 64-bit path follows the same rule. An unsigned underflow wraps before the cast to
          // long, and checked mode throws OverflowException.
          longResult = (long)(isChecked == false ? leftULong - rightULong : checked(leftULong - rightULong));
        } else {
          var leftLong = (left).__n9da50fdb50ac732b6b5cdcfc();
          rightLong = (right).__n9da50fdb50ac732b6b5cdcfc();
          longResult = isChecked == false ? leftLong - rightLong : checked(leftLong - rightLong);
        }
        pointer = new IntPtr(longResult);
        return new bki.blt((System.Reflection.Pointer.Box(pointer.ToPointer(), pointerValue.__n505f60f28ec8cd658fc879ab())), pointerValue.__n505f60f28ec8cd658fc879ab());}
    }
    public override System.TypeCode __nb0fd3983c81ef155b47ed1d8() {
      // This must match the width chosen in mbv, because the add and subtract paths branch on this
      // code.
      return System.IntPtr.Size == 4 ? global::System.TypeCode.UInt32 : global::System.TypeCode.UInt64;
    }
    public override nint __nc20449458f8f79e7cf0bddbd() {
      return mbs.__nc20449458f8f79e7cf0bddbd();
    }
    public override void __n13f7afff330bebd58ae77284(object value) {
      // The boxed pointer and its integer form are both kept, so the integer accessors read mbs
      // and never unbox again.
      mbt = value; mbs = mbv(value);
    }
    public override float __nec7a9376f1a603f8a2cbce83() {
      return (mbs).__nec7a9376f1a603f8a2cbce83();
    }
    public override nuint __n74194f11f22569500742f21f() {
      return mbs.__n74194f11f22569500742f21f();
    }
    public override long __n9da50fdb50ac732b6b5cdcfc() {
      return mbs.__n9da50fdb50ac732b6b5cdcfc();
    }
    public static unsafe bld mbx(bld left, bld right, bool isChecked, bool isUnsigned) {
      var pointerValue = default(blt); var leftLong = default(long); var rightInt = default(int); var leftInt = default(int);
      var rightULong = default(ulong); var longResult = default(long); var rightLong = default(long); var leftUInt = default(uint); var rightUInt = default(uint); var intResult = default(int);
      pointerValue = (left) is blt ? (blt)left : (bki.blt)right;
      switch (pointerValue.__nb0fd3983c81ef155b47ed1d8()) {
      case System.TypeCode.UInt32:
        if(isUnsigned) {
          leftUInt = (left).__n00d0cba9f0e21821244397f3();
          rightUInt = (right).__n00d0cba9f0e21821244397f3();
          // An unsigned 32-bit sum wraps past uint.MaxValue unless isChecked is set. For example,
          // 0xFFFFFFFF + 1 gives 0.
          intResult = (int)(isChecked == false ? leftUInt + rightUInt : checked(leftUInt + rightUInt));
        } else {
          leftInt = (left).__n21dc7d8353d73c4b0ce092b4();
          rightInt = (right).__n21dc7d8353d73c4b0ce092b4();
          intResult = isChecked == false ? leftInt + rightInt : checked(leftInt + rightInt);
        }
        var intPointer = new IntPtr(intResult);
        return new bki.blt(System.Reflection.Pointer.Box(intPointer.ToPointer(), pointerValue.__n505f60f28ec8cd658fc879ab()), (pointerValue).__n505f60f28ec8cd658fc879ab());
      default:
        if(isUnsigned) {
          var leftULong = (left).__ncb534f18951b57212c52264b();
          rightULong = (right).__ncb534f18951b57212c52264b();
          longResult = (long)(isChecked == false ? leftULong + rightULong : checked(leftULong + rightULong));
        } else {
          leftLong = (left).__n9da50fdb50ac732b6b5cdcfc();
          rightLong = (right).__n9da50fdb50ac732b6b5cdcfc();
          longResult = isChecked == false ? leftLong + rightLong : checked(leftLong + rightLong);
        }
        var longPointer = new System.IntPtr(longResult);
        return new bki.blt((System.Reflection.Pointer.Box(longPointer.ToPointer(), pointerValue.__n505f60f28ec8cd658fc879ab())), (pointerValue).__n505f60f28ec8cd658fc879ab());}
    }
    public override ulong __ncb534f18951b57212c52264b() {
      return mbs.__ncb534f18951b57212c52264b();
    }
    public override uint __n00d0cba9f0e21821244397f3() {
      return (mbs).__n00d0cba9f0e21821244397f3();
    }
  } private sealed partial class blu : ble {
    private object mby;
    public override System.Type __n505f60f28ec8cd658fc879ab() {
      return typeof(System.ValueType);
    }
    public override void __n13f7afff330bebd58ae77284(object value) {
      // Only null or value-type instances are accepted. Anything else throws ArgumentException.
      if (value != null && !(value is System.ValueType)) {
        throw new System.ArgumentException();}
      (this).mby = value;
    }
    public override bki.bld __na6b9a5c2d925a48f2c21ce95() {
      // A null value gives a copy that holds null.
      object copy = null;
      if (mby != null) {
        var type = (this).mby.GetType();
        System.Reflection.FieldInfo[] fields;
        fields = (type).GetFields(System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance);
        // A new instance is filled field by field, public and non-public, so the copy never shares
        // the stored box. Activator needs the type to be creatable without arguments.
        copy = System.Activator.CreateInstance(type);
        for(var index = 0; index < fields.Length; index = index + 1) {
          var field = fields[index];
          field.SetValue(copy, field.GetValue(mby));}
      }
      return new blu(copy);
    }
    public override object __nb711421dfc777a0e4a628b70() {
      return mby;
    }
  } private sealed partial class blv : ble {
    private System.Array mbz;
    public override void __n13f7afff330bebd58ae77284(object value) {
      (this).mbz = ((global::System.Array)value);}
    public override bki.bld __na6b9a5c2d925a48f2c21ce95() {
      // The copy refers to the same array, so element writes show through both.
      return new blv(mbz);
    }
    public override object __nb711421dfc777a0e4a628b70() {
      return mbz;
    }
    public override bool __n0a8e76f4d8c0d71c2d98183b() {
      // Only a null array reports false.
      switch (mbz) {
        default:
      return true;
      case null:
      return false;}
    }
  } private abstract class blw : ble {
    public override bool __ndebd88f941278fd01c999329() {
      return true;
    }
  } private sealed partial class blx : blw {
    private bki.bld mca; public override void __n0d77f345502afbcf769fc118(System.Reflection.FieldInfo field, object value) {
      (this).mca.__n0d77f345502afbcf769fc118(field, value);
    }
    public override bki.bld __na6b9a5c2d925a48f2c21ce95() {
      // The copy wraps the same inner value, so writes through either reach the same storage.
      return new blx(mca);
    }
    public override bool __n0a8e76f4d8c0d71c2d98183b() {
      return mca != null;
    }
    public override object __nb711421dfc777a0e4a628b70() {
      return mca.__nb711421dfc777a0e4a628b70();
    }
    public override void __n13f7afff330bebd58ae77284(object value) {
      (this).mca.__n13f7afff330bebd58ae77284(value);
    }
    public override global::System.Type __n505f60f28ec8cd658fc879ab() {
      return (this).mca.__n505f60f28ec8cd658fc879ab();
    }
  } private sealed class bly : ble {
    private bki.bld inner; public override void __n0d77f345502afbcf769fc118(System.Reflection.FieldInfo field, object value) {
      // The barrier comes before the write, so earlier memory operations are visible first.
      System.Threading.Thread.MemoryBarrier(); (inner).__n0d77f345502afbcf769fc118(field, value);
    }
    public override ushort __nc6b9e12a8d338e128257f263() {
      var result = default(ushort);
      // Every read takes its barrier after loading the inner value, so later reads are not moved
      // before it.
      result = inner.__nc6b9e12a8d338e128257f263(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override uint __n00d0cba9f0e21821244397f3() {
      var result = default(uint);
      result = (inner).__n00d0cba9f0e21821244397f3(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override sbyte __nb12be4547dd661bdddfc69d5() {
      var result = default(sbyte);
      result = inner.__nb12be4547dd661bdddfc69d5(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override byte __n7efe1ce1b8f0da5e538c84af() {
      var result = default(byte);
      result = (inner).__n7efe1ce1b8f0da5e538c84af(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override short __nbc6ff565f698135608b8d0e0() {
      var result = default(short);
      result = (inner).__nbc6ff565f698135608b8d0e0(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override int __n21dc7d8353d73c4b0ce092b4() {
      var result = default(int);
      result = inner.__n21dc7d8353d73c4b0ce092b4(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override ulong __ncb534f18951b57212c52264b() {
      var result = default(ulong);
      result = inner.__ncb534f18951b57212c52264b(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override long __n9da50fdb50ac732b6b5cdcfc() {
      var result = default(long);
      result = (inner).__n9da50fdb50ac732b6b5cdcfc(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override float __nec7a9376f1a603f8a2cbce83() {
      var result = default(float);
      result = inner.__nec7a9376f1a603f8a2cbce83(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override double __n2f3b6023c8231b2b50c5e8ba() {
      var result = default(double);
      result = (inner).__n2f3b6023c8231b2b50c5e8ba(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override bool __n0a8e76f4d8c0d71c2d98183b() {
      var result = default(bool);
      result = (inner).__n0a8e76f4d8c0d71c2d98183b(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override object __nb711421dfc777a0e4a628b70() {
      var result = default(object);
      result = inner.__nb711421dfc777a0e4a628b70(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override void __n13f7afff330bebd58ae77284(object value) {
      System.Threading.Thread.MemoryBarrier(); inner.__n13f7afff330bebd58ae77284(value);
    }
    public override bki.ble __n8a4572e1efabc9f2251f564f() {
      // This returns itself, so the wrapper stays in place and is never unwrapped.
      return (this);
    }
    public override bki.bld __na6b9a5c2d925a48f2c21ce95() {
      // A barrier-wrapped value cannot be copied and always throws InvalidOperationException.
      throw new System.InvalidOperationException();
    }
    public override global::System.Type __n505f60f28ec8cd658fc879ab() {
      return inner.__n505f60f28ec8cd658fc879ab();
    }
    public override bool __ndebd88f941278fd01c999329() {
      return (this).inner.__ndebd88f941278fd01c999329();
    }
    public override global::System.TypeCode __nb0fd3983c81ef155b47ed1d8() {
      return (this).inner.__nb0fd3983c81ef155b47ed1d8();
    }
  } private sealed class blz : blw {
    private bki.bld mirror; private bki.bld target; public blz(bki.bld targetValue, bki.bld mirrorValue) {
      (target) = (targetValue);
      mirror = (mirrorValue);
    }
    public override void __n13f7afff330bebd58ae77284(object value) {
      (target).__n13f7afff330bebd58ae77284(value);
      (mirror).__n13f7afff330bebd58ae77284(target.__nb711421dfc777a0e4a628b70());
    }
    public override System.Type __n505f60f28ec8cd658fc879ab() {
      return (target).__n505f60f28ec8cd658fc879ab();
    }
    public override bki.bld __na6b9a5c2d925a48f2c21ce95() {
      // The copy shares the same target and mirror, so it keeps writing to both.
      return new blz(target, mirror);
    }
    public override bool __n0a8e76f4d8c0d71c2d98183b() {
      // Only a null target reports false.
      switch (target) {
      default:
      return true;
      case null:
      return false;}
    }
    public override object __nb711421dfc777a0e4a628b70() {
      return (target).__nb711421dfc777a0e4a628b70();
    }
  } private sealed class bma : blw {
    private bki.bld owner; private System.Reflection.FieldInfo field;
    public bma(System.Reflection.FieldInfo fieldInfo, bki.bld ownerValue) {
      field = fieldInfo;
      owner = ownerValue;
    }
    public override void __n13f7afff330bebd58ae77284(object value) {
      // Writes go through the owner, so a value-type owner can store the changed field back.
      owner.__n0d77f345502afbcf769fc118(field, value);
    }
    public override bki.bld __na6b9a5c2d925a48f2c21ce95() {
      // The copy refers to the same field of the same owner and is not a snapshot.
      return new bma(this.field, (this).owner);
    }
    public override System.Type __n505f60f28ec8cd658fc879ab() {
      return field.FieldType;
    }
    public override object __nb711421dfc777a0e4a628b70() {
      var ownerObject = default(object);
      // When the owner holds a pointer and the field belongs to a value type, the struct is read
      // from the owner's address with PtrToStructure. Otherwise the field is read from the owner's
      // object.
      switch ((int)(owner.__n505f60f28ec8cd658fc879ab().IsPointer ? field.DeclaringType.IsValueType ? 2 : 1 : 0)) {
      case 2:
        var address = owner.__nc20449458f8f79e7cf0bddbd();
        ownerObject = (System.Runtime.InteropServices.Marshal.PtrToStructure(address, this.field.DeclaringType));
        break;
      default:
        ownerObject = owner.__nb711421dfc777a0e4a628b70();
        break;}
      var instance = ownerObject;
      return field.GetValue(instance);
    }
  } private sealed partial class bmb : blw {
    private int mcg; private System.Array mch;
    public override System.Type __n505f60f28ec8cd658fc879ab() {
      // The reported type is the array's element type, not the type of the current value.
      return mch.GetType().GetElementType();
    }
    public override void __n0d77f345502afbcf769fc118(System.Reflection.FieldInfo field, object value) {
      var element = ((this).__nb711421dfc777a0e4a628b70());
      field.SetValue(element, value);
      // GetValue boxes a value-type element, so SetValue changes only that boxed copy. It has to
      // be written back into the array, or the field change is lost.
      if(element is System.ValueType) {
        __n13f7afff330bebd58ae77284(element);}
    }
    public override object __nb711421dfc777a0e4a628b70() {
      // Every read fetches the element at index mcg again, so changes made elsewhere in the array
      // are seen.
      return mch.GetValue(mcg);
    }
    public override bki.bld __na6b9a5c2d925a48f2c21ce95() {
      // The copy shares the array and index.
      return new bmb(mch, this.mcg);
    }
  }
}
#pragma warning restore 1591, 0419, 1574
