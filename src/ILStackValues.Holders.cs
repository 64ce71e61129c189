/*
 * Nested holder classes that each present a different kind of storage as a NumericValue: a boxed
 * pointer, a boxed struct, an array, a forwarded target, a volatile wrapper, a mirrored pair, a
 * field of an owner and an array element. Reads go through GetValue or the As* accessors, and
 * writes go through SetValue or SetField, which the reference-like holders pass on to the target,
 * owner or array they wrap. In most holders Dereference builds a new holder over the same target,
 * owner or array, so writes through either holder reach the same place. BoxedStructHolder instead
 * copies the struct field by field, and VolatileValue refuses to dereference. BoxedPointer's Add
 * and Subtract pick 32-bit or 64-bit integer arithmetic from the process pointer size and box the
 * result as a pointer of the operand's pointer type.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Reflection;
#pragma warning disable 1591, 0419, 1574
public partial class ILStackValues {
  private sealed partial class BoxedPointer : NumericValue {
    /// <summary>
    /// A null value becomes address zero. A 4-byte process stores the address in IntValue as Int32, and
    /// any other size stores it in Int64Constant as Int64.
    /// </summary>
    private unsafe static ConvertibleValue WrapPointer(object value) {
      var pointer = value == null ? IntPtr.Zero : new IntPtr(Pointer.Unbox(value));
      switch (System.IntPtr.Size) {
      case 4:
        return new IntValue(pointer.ToInt32());
      default:
        return new Int64Constant(pointer.ToInt64());}
    }
    /// <summary>
    /// Mirrors Add. For example, in a 4-byte process with isUnsigned set, a pointer at 0x10 minus 4
    /// gives 0x0C. With isChecked set, unsigned 2 minus 5 throws OverflowException. Unchecked, the
    /// same subtraction wraps to 0xFFFFFFFD, and the outer int cast, which sits outside the checked
    /// expression, turns that into -1.
    /// </summary>
    public static unsafe ConvertibleValue Subtract(ConvertibleValue left, ConvertibleValue right, bool isChecked, bool isUnsigned) {
      var leftUInt = default(uint); var longResult = default(long); var pointerValue = default(BoxedPointer); var rightInt = default(int);
      var rightUInt = default(uint); var intResult = default(int); var leftULong = default(ulong); var leftInt = default(int); var rightLong = default(long); var pointer = default(IntPtr);
      // Whichever operand is a BoxedPointer sets the pointer width and the pointer type of the result. The
      // other operand may be any ConvertibleValue, read as a plain integer.
      pointerValue = left is BoxedPointer ? (BoxedPointer)left : (ILStackValues.BoxedPointer)right;
      // GetTypeCode reports UInt32 only in a 4-byte process, so that case does 32-bit math and
      // every other size falls to the 64-bit default branch.
      switch (pointerValue.GetTypeCode()) {
      case System.TypeCode.UInt32:
        if(isUnsigned) {
          leftUInt = (left).AsUInt32();
          rightUInt = (right).AsUInt32();
          intResult = (int)(isChecked == false ? leftUInt - rightUInt : checked(leftUInt - rightUInt));
        } else {
          leftInt = (left).AsInt32();
          rightInt = (right).AsInt32();
          intResult = isChecked == false ? leftInt - rightInt : checked(leftInt - rightInt);
        }
        // The integer result becomes an address and is reboxed with the pointer operand's AsType,
        // so the result keeps the same pointer type as its input.
        pointer = new IntPtr(intResult);
        return new BoxedPointer((Pointer.Box(pointer.ToPointer(), pointerValue.AsType())), (pointerValue).AsType());
      default:
        if(isUnsigned) {
          leftULong = (left).AsUInt64();
          var rightULong = (right).AsUInt64();
          longResult = (long)(isChecked == false ? leftULong - rightULong : checked(leftULong - rightULong));
        } else {
          var leftLong = (left).AsInt64();
          rightLong = (right).AsInt64();
          longResult = isChecked == false ? leftLong - rightLong : checked(leftLong - rightLong);
        }
        pointer = new IntPtr(longResult);
        return new ILStackValues.BoxedPointer((System.Reflection.Pointer.Box(pointer.ToPointer(), pointerValue.AsType())), pointerValue.AsType());}
    }
    public override System.TypeCode GetTypeCode() {
      // This must match the width chosen in WrapPointer, because the add and subtract paths branch on this
      // code.
      return System.IntPtr.Size == 4 ? global::System.TypeCode.UInt32 : global::System.TypeCode.UInt64;
    }
    public override nint AsNativeInt() {
      return inner.AsNativeInt();
    }
    public override void SetValue(object value) {
      // The boxed pointer and its integer form are both kept, so the integer accessors read inner
      // and never unbox again.
      boxedValue = value; inner = WrapPointer(value);
    }
    public override float AsSingle() {
      return (inner).AsSingle();
    }
    public override nuint AsUIntPtr() {
      return inner.AsUIntPtr();
    }
    public override long AsInt64() {
      return inner.AsInt64();
    }
    /// <summary>
    /// Either operand may be the pointer and the other is read as an integer, so pointer plus
    /// offset and offset plus pointer both work. For example, in an 8-byte process with signed
    /// math, 0x1000 plus 8 gives a BoxedPointer at 0x1008. With isChecked set, long.MaxValue plus 1
    /// throws OverflowException instead of wrapping.
    /// </summary>
    public static unsafe ConvertibleValue Add(ConvertibleValue left, ConvertibleValue right, bool isChecked, bool isUnsigned) {
      var pointerValue = default(BoxedPointer); var leftLong = default(long); var rightInt = default(int); var leftInt = default(int);
      var rightULong = default(ulong); var longResult = default(long); var rightLong = default(long); var leftUInt = default(uint); var rightUInt = default(uint); var intResult = default(int);
      // At least one operand must be a BoxedPointer, otherwise the cast of right throws
      // InvalidCastException.
      pointerValue = (left) is BoxedPointer ? (BoxedPointer)left : (ILStackValues.BoxedPointer)right;
      switch (pointerValue.GetTypeCode()) {
      case System.TypeCode.UInt32:
        if(isUnsigned) {
          leftUInt = (left).AsUInt32();
          rightUInt = (right).AsUInt32();
          // Only the addition is checked. The conversion from uint to int sits outside it, so an
          // unsigned sum above int.MaxValue wraps to a negative address value rather than
          // throwing.
          intResult = (int)(isChecked == false ? leftUInt + rightUInt : checked(leftUInt + rightUInt));
        } else {
          leftInt = (left).AsInt32();
          rightInt = (right).AsInt32();
          intResult = isChecked == false ? leftInt + rightInt : checked(leftInt + rightInt);
        }
        var intPointer = new IntPtr(intResult);
        return new ILStackValues.BoxedPointer(System.Reflection.Pointer.Box(intPointer.ToPointer(), pointerValue.AsType()), (pointerValue).AsType());
      default:
        if(isUnsigned) {
          var leftULong = (left).AsUInt64();
          rightULong = (right).AsUInt64();
          longResult = (long)(isChecked == false ? leftULong + rightULong : checked(leftULong + rightULong));
        } else {
          leftLong = (left).AsInt64();
          rightLong = (right).AsInt64();
          longResult = isChecked == false ? leftLong + rightLong : checked(leftLong + rightLong);
        }
        var longPointer = new System.IntPtr(longResult);
        return new ILStackValues.BoxedPointer((System.Reflection.Pointer.Box(longPointer.ToPointer(), pointerValue.AsType())), (pointerValue).AsType());}
    }
    public override ulong AsUInt64() {
      return inner.AsUInt64();
    }
    public override uint AsUInt32() {
      return (inner).AsUInt32();
    }
  } private sealed partial class BoxedStructHolder : NumericValue {
    /// <summary>
    /// Holds a boxed value type, or null. Reads hand out this box as it is, with no copy.
    /// </summary>
    private object boxedValue;
    public override System.Type AsType() {
      return typeof(System.ValueType);
    }
    public override void SetValue(object value) {
      // Null is allowed, and any non-value-type object is rejected with ArgumentException.
      if (value != null && !(value is System.ValueType)) {
        throw new System.ArgumentException();}
      (this).boxedValue = value;
    }
    /// <summary>
    /// Gives value semantics by building a fresh instance of the same runtime type and copying each
    /// instance field, public and non-public, into it. The copy is shallow, so reference-typed
    /// fields still point at the same objects. A null box yields a holder of null.
    /// </summary>
    public override ILStackValues.ConvertibleValue Dereference() {
      object copy = null;
      if (boxedValue != null) {
        var type = (this).boxedValue.GetType();
        System.Reflection.FieldInfo[] fields;
        fields = (type).GetFields(System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance);
        copy = System.Activator.CreateInstance(type);
        for(var index = 0; index < fields.Length; index = index + 1) {
          var field = fields[index];
          // The copy is boxed, so FieldInfo.SetValue changes that box in place, and the changes
          // made by the loop remain in the copy that is returned.
          field.SetValue(copy, field.GetValue(boxedValue));}
      }
      return new BoxedStructHolder(copy);
    }
    public override object GetValue() {
      return boxedValue;
    }
  } private sealed partial class ArgumentsValue : NumericValue {
    /// <summary>
    /// SetValue casts whatever it is given to Array, so a non-array value throws
    /// InvalidCastException.
    /// </summary>
    private System.Array array;
    public override void SetValue(object value) {
      (this).array = ((global::System.Array)value);}
    public override ILStackValues.ConvertibleValue Dereference() {
      // The new holder shares the same array instance, so element writes through either holder are
      // seen by both.
      return new ArgumentsValue(array);
    }
    public override object GetValue() {
      return array;
    }
    public override bool AsBoolean() {
      // Truthiness is just whether an array is held: null gives false and any array, even an empty
      // one, gives true.
      switch (array) {
        default:
      return true;
      case null:
      return false;}
    }
  } private abstract class BaseHolder : NumericValue {
    /// <summary>
    /// Every holder derived from this base reports that it has a value, whatever it currently
    /// holds.
    /// </summary>
    public override bool HasValue() {
      return true;
    }
  } private sealed partial class ForwardingHolder : BaseHolder {
    /// <summary>
    /// Every read and write is passed on to target, and Dereference wraps the same target, so this
    /// holder behaves as a reference to it.
    /// </summary>
    private ILStackValues.ConvertibleValue target; public override void SetField(System.Reflection.FieldInfo field, object value) {
      (this).target.SetField(field, value);
    }
    public override ILStackValues.ConvertibleValue Dereference() {
      return new ForwardingHolder(target);
    }
    public override bool AsBoolean() {
      // Reports only whether a target is set. GetValue, SetValue, SetField and AsType call target
      // directly.
      return target != null;
    }
    public override object GetValue() {
      return target.GetValue();
    }
    public override void SetValue(object value) {
      (this).target.SetValue(value);
    }
    public override global::System.Type AsType() {
      return (this).target.AsType();
    }
  } private sealed class VolatileValue : NumericValue {
    /// <summary>
    /// Writes put a full memory barrier before calling inner, and reads put one after calling
    /// inner. This keeps a volatile write from moving after earlier memory operations and a
    /// volatile read from moving after later ones.
    /// </summary>
    private ILStackValues.ConvertibleValue inner; public override void SetField(System.Reflection.FieldInfo field, object value) {
      System.Threading.Thread.MemoryBarrier(); (inner).SetField(field, value);
    }
    public override ushort AsUInt16() {
      var result = default(ushort);
      result = inner.AsUInt16(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override uint AsUInt32() {
      var result = default(uint);
      result = (inner).AsUInt32(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override sbyte AsSByte() {
      var result = default(sbyte);
      result = inner.AsSByte(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override byte AsByte() {
      var result = default(byte);
      result = (inner).AsByte(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override short AsInt16() {
      var result = default(short);
      result = (inner).AsInt16(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override int AsInt32() {
      var result = default(int);
      result = inner.AsInt32(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override ulong AsUInt64() {
      var result = default(ulong);
      result = inner.AsUInt64(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override long AsInt64() {
      var result = default(long);
      result = (inner).AsInt64(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override float AsSingle() {
      var result = default(float);
      result = inner.AsSingle(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override double AsDouble() {
      var result = default(double);
      result = (inner).AsDouble(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override bool AsBoolean() {
      var result = default(bool);
      result = (inner).AsBoolean(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override object GetValue() {
      var result = default(object);
      result = inner.GetValue(); System.Threading.Thread.MemoryBarrier();
      return result;
    }
    public override void SetValue(object value) {
      System.Threading.Thread.MemoryBarrier(); inner.SetValue(value);
    }
    public override ILStackValues.NumericValue AsPrimitive() {
      // Returns itself rather than inner's primitive form, so later conversions still go through
      // the barrier-wrapped accessors.
      return (this);
    }
    public override ILStackValues.ConvertibleValue Dereference() {
      // A volatile wrapper can't be turned into a reference, so any attempt throws
      // InvalidOperationException.
      throw new System.InvalidOperationException();
    }
    public override global::System.Type AsType() {
      return inner.AsType();
    }
    public override bool HasValue() {
      return (this).inner.HasValue();
    }
    public override global::System.TypeCode GetTypeCode() {
      return (this).inner.GetTypeCode();
    }
  } private sealed class BinaryPair : BaseHolder {
    /// <summary>
    /// Keeps two holders in step: target is the one read from, and mirror receives a copy of each
    /// write.
    /// </summary>
    private ILStackValues.ConvertibleValue mirror; private ILStackValues.ConvertibleValue target; public BinaryPair(ILStackValues.ConvertibleValue targetValue, ILStackValues.ConvertibleValue mirrorValue) {
      (target) = (targetValue);
      mirror = (mirrorValue);
    }
    /// <summary>
    /// Target is written first, and mirror then gets whatever target reads back rather than the raw
    /// argument, so both end up holding the same stored value.
    /// </summary>
    public override void SetValue(object value) {
      (target).SetValue(value);
      (mirror).SetValue(target.GetValue());
    }
    public override System.Type AsType() {
      return (target).AsType();
    }
    public override ILStackValues.ConvertibleValue Dereference() {
      return new BinaryPair(target, mirror);
    }
    public override bool AsBoolean() {
      switch (target) {
      default:
      return true;
      case null:
      return false;}
    }
    public override object GetValue() {
      return (target).GetValue();
    }
  } private sealed class FieldHolder : BaseHolder {
    /// <summary>
    /// Stands for one field of an owner holder: writes go to owner.SetField, and reads fetch the
    /// owner and then the field.
    /// </summary>
    private ILStackValues.ConvertibleValue owner; private System.Reflection.FieldInfo field;
    public FieldHolder(System.Reflection.FieldInfo fieldInfo, ILStackValues.ConvertibleValue ownerValue) {
      field = fieldInfo;
      owner = ownerValue;
    }
    public override void SetValue(object value) {
      owner.SetField(field, value);
    }
    public override ILStackValues.ConvertibleValue Dereference() {
      return new FieldHolder(this.field, (this).owner);
    }
    public override System.Type AsType() {
      return field.FieldType;
    }
    public override object GetValue() {
      var ownerObject = default(object);
      // The switch yields 2 when owner is typed as a pointer and the field's declaring type is a
      // value type, 1 for a pointer to a reference type, and 0 otherwise. Only 2 has its own case,
      // and both 1 and 0 fall to default.
      switch ((int)(owner.AsType().IsPointer ? field.DeclaringType.IsValueType ? 2 : 1 : 0)) {
      case 2:
        // For example, if owner points at a struct Point and the field is X, the struct is
        // marshalled from that native address into a managed copy, and X is read from that copy.
        var address = owner.AsNativeInt();
        ownerObject = (System.Runtime.InteropServices.Marshal.PtrToStructure(address, this.field.DeclaringType));
        break;
      default:
        ownerObject = owner.GetValue();
        break;}
      var instance = ownerObject;
      return field.GetValue(instance);
    }
  } private sealed partial class ArrayElementAccessor : BaseHolder {
    /// <summary>
    /// Refers to one slot of an array by position, and doesn't hold the element itself.
    /// </summary>
    private int index; private System.Array array;
    public override System.Type AsType() {
      // Reports the array's element type, not the runtime type of the value now in the slot.
      return array.GetType().GetElementType();
    }
    public override void SetField(System.Reflection.FieldInfo field, object value) {
      // GetValue returns the element, and for a value type that element is a boxed copy.
      var element = ((this).GetValue());
      field.SetValue(element, value);
      // A field set on a boxed struct changes only the copy, so the modified box is written back
      // to the slot through SetValue. Reference-type elements are changed in place and need no
      // write-back.
      if(element is System.ValueType) {
        SetValue(element);}
    }
    public override object GetValue() {
      // Every read fetches the element at that index again, so changes made elsewhere in the array
      // are seen.
      return array.GetValue(index);
    }
    public override ILStackValues.ConvertibleValue Dereference() {
      // The new accessor refers to the same array and index, so it sees and makes the same slot
      // changes.
      return new ArrayElementAccessor(array, this.index);
    }
  }
}
#pragma warning restore 1591, 0419, 1574
