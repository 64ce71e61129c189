/*
 * Defines one protobuf message with nineteen scalar and string fields and converts it between
 * objects and the protobuf binary wire format. Reading goes Parser or MergeFrom(CodedInputStream)
 * into InternalMergeFrom, which walks tags and fills the private backing fields. Writing goes
 * WriteTo into InternalWriteTo, and CalculateSize predicts the byte count, so the two must stay in
 * step. Zero, empty and false values are never written, and unrecognised tags are kept in
 * _unknownFields so they survive a read-then-write round trip. Equals, GetHashCode, MergeFrom and
 * the copy constructor each walk the same fields in field-number order.
 */
#pragma warning disable 1591, 0612, 3021

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace ValdeTec.ProtoBuf {

  #region Messages
  /// <summary>
  ///多设备连接
  /// </summary>
  public sealed class NewDeviceConnect : pb::IMessage<NewDeviceConnect>
      , pb::IBufferMessage
      {
    /// <summary>
    /// One shared parser for all callers; its factory hands out a fresh empty message for each
    /// parse, so parsed results never share state.
    /// </summary>
    private static readonly pb::MessageParser<NewDeviceConnect> _parser = new pb::MessageParser<NewDeviceConnect>(() => new NewDeviceConnect());
    /// <summary>
    /// Holds fields read from the wire whose tags match no case below; stays null until the first
    /// such tag arrives, which is why every use checks for null.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<NewDeviceConnect> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Takes entry 0 of the message list from the generated reflection class, so this index must
      // match where this message sits in that descriptor.
      get { return UDPMessageReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public NewDeviceConnect() {
    }


    /// <summary>Field number for the "width" field.</summary>
    public const int WidthFieldNumber = 1;
    /// <summary>
    /// Backing fields start at the type default (0, false, 0L or ""), which is also the value
    /// treated as "absent" when writing, hashing and merging.
    /// </summary>
    private int width_;

    /// <summary>Field number for the "height" field.</summary>
    public const int HeightFieldNumber = 2;
    private int height_;

    /// <summary>Field number for the "deviceName" field.</summary>
    public const int DeviceNameFieldNumber = 3;
    /// <summary>
    /// String fields start as "" rather than null, and the setters reject null, so the .Length
    /// checks elsewhere never meet a null reference.
    /// </summary>
    private string deviceName_ = "";

    /// <summary>Field number for the "realAndroidId" field.</summary>
    public const int RealAndroidIdFieldNumber = 4;
    private string realAndroidId_ = "";

    /// <summary>Field number for the "WMSize" field.</summary>
    public const int WMSizeFieldNumber = 5;
    private string wMSize_ = "";


    /// <summary>Field number for the "VideoCodec" field.</summary>
    public const int VideoCodecFieldNumber = 6;
    private string videoCodec_ = "";

    /// <summary>Field number for the "deviceid" field.</summary>
    public const int DeviceidFieldNumber = 7;
    private string deviceid_ = "";

    /// <summary>Field number for the "IsInstallValdeTec" field.</summary>
    public const int IsInstallValdeTecFieldNumber = 8;
    private bool isInstallValdeTec_;

    /// <summary>Field number for the "InstallValdeTecLastVersion" field.</summary>
    public const int InstallValdeTecLastVersionFieldNumber = 9;
    private string installValdeTecLastVersion_ = "";

    /// <summary>Field number for the "IsRefreshDirectory" field.</summary>
    public const int IsRefreshDirectoryFieldNumber = 10;
    private bool isRefreshDirectory_;

    /// <summary>Field number for the "CanGetIcon" field.</summary>
    public const int CanGetIconFieldNumber = 11;
    private bool canGetIcon_;

    /// <summary>Field number for the "CanSendFileSocket" field.</summary>
    public const int CanSendFileSocketFieldNumber = 12;
    private bool canSendFileSocket_;

    /// <summary>Field number for the "ShareId" field.</summary>
    public const int ShareIdFieldNumber = 13;
    private string shareId_ = "";

    /// <summary>Field number for the "ConnectType" field.</summary>
    public const int ConnectTypeFieldNumber = 14;
    private int connectType_;

    /// <summary>Field number for the "Orideviceid" field.</summary>
    public const int OrideviceidFieldNumber = 15;
    private string orideviceid_ = "";

    /// <summary>Field number for the "ShareType" field.</summary>
    public const int ShareTypeFieldNumber = 16;
    private string shareType_ = "";

    /// <summary>Field number for the "BackSessionId" field.</summary>
    public const int BackSessionIdFieldNumber = 17;
    /// <summary>
    /// The only 64-bit field; it is written and read as a varint int64 under field number 17.
    /// </summary>
    private long backSessionId_;

    /// <summary>Field number for the "IsOtg" field.</summary>
    public const int IsOtgFieldNumber = 18;
    private bool isOtg_;

    /// <summary>Field number for the "AdbSercicePort" field.</summary>
    public const int AdbSercicePortFieldNumber = 19;
    private int adbSercicePort_;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public NewDeviceConnect(NewDeviceConnect other) : this() {
      // Copies every field one by one; strings are immutable, so sharing their references leaves
      // the copy independent of the source.
      width_ = other.width_;
      height_ = other.height_;
      deviceName_ = other.deviceName_;
      realAndroidId_ = other.realAndroidId_;
      wMSize_ = other.wMSize_;
      videoCodec_ = other.videoCodec_;
      deviceid_ = other.deviceid_;
      isInstallValdeTec_ = other.isInstallValdeTec_;
      installValdeTecLastVersion_ = other.installValdeTecLastVersion_;
      isRefreshDirectory_ = other.isRefreshDirectory_;
      canGetIcon_ = other.canGetIcon_;
      canSendFileSocket_ = other.canSendFileSocket_;
      shareId_ = other.shareId_;
      connectType_ = other.connectType_;
      orideviceid_ = other.orideviceid_;
      shareType_ = other.shareType_;
      backSessionId_ = other.backSessionId_;
      isOtg_ = other.isOtg_;
      adbSercicePort_ = other.adbSercicePort_;
      // The unknown-field set is cloned rather than shared, so merging more bytes into the copy
      // later leaves the source's set untouched.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public NewDeviceConnect Clone() {
      // Deep-enough copy built through the copy constructor above.
      return new NewDeviceConnect(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int Width {
      get { return width_; }
      set {
        width_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int Height {
      get { return height_; }
      set {
        height_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string DeviceName {
      get { return deviceName_; }
      set {
        // A null value throws from CheckNotNull, which keeps the non-null rule every .Length test
        // in this class depends on.
        deviceName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string RealAndroidId {
      get { return realAndroidId_; }
      set {
        realAndroidId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string WMSize {
      get { return wMSize_; }
      set {
        wMSize_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string VideoCodec {
      get { return videoCodec_; }
      set {
        videoCodec_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string Deviceid {
      get { return deviceid_; }
      set {
        deviceid_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool IsInstallValdeTec {
      get { return isInstallValdeTec_; }
      set {
        isInstallValdeTec_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string InstallValdeTecLastVersion {
      get { return installValdeTecLastVersion_; }
      set {
        installValdeTecLastVersion_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool IsRefreshDirectory {
      get { return isRefreshDirectory_; }
      set {
        isRefreshDirectory_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool CanGetIcon {
      get { return canGetIcon_; }
      set {
        canGetIcon_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool CanSendFileSocket {
      get { return canSendFileSocket_; }
      set {
        canSendFileSocket_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string ShareId {
      get { return shareId_; }
      set {
        shareId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int ConnectType {
      get { return connectType_; }
      set {
        connectType_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string Orideviceid {
      get { return orideviceid_; }
      set {
        orideviceid_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string ShareType {
      get { return shareType_; }
      set {
        shareType_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public long BackSessionId {
      get { return backSessionId_; }
      set {
        backSessionId_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool IsOtg {
      get { return isOtg_; }
      set {
        isOtg_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int AdbSercicePort {
      get { return adbSercicePort_; }
      set {
        adbSercicePort_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      // A non-message argument becomes null through the "as" cast and so compares unequal in the
      // typed overload.
      return Equals(other as NewDeviceConnect);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(NewDeviceConnect other) {
      // Null is never equal; the same instance is equal without looking at fields.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Compares field by field in field-number order and stops at the first difference; strings
      // compare by value through the string operator.
      if (Width != other.Width) return false;
      if (Height != other.Height) return false;
      if (DeviceName != other.DeviceName) return false;
      if (RealAndroidId != other.RealAndroidId) return false;
      if (WMSize != other.WMSize) return false;
      if (VideoCodec != other.VideoCodec) return false;
      if (Deviceid != other.Deviceid) return false;
      if (IsInstallValdeTec != other.IsInstallValdeTec) return false;
      if (InstallValdeTecLastVersion != other.InstallValdeTecLastVersion) return false;
      if (IsRefreshDirectory != other.IsRefreshDirectory) return false;
      if (CanGetIcon != other.CanGetIcon) return false;
      if (CanSendFileSocket != other.CanSendFileSocket) return false;
      if (ShareId != other.ShareId) return false;
      if (ConnectType != other.ConnectType) return false;
      if (Orideviceid != other.Orideviceid) return false;
      if (ShareType != other.ShareType) return false;
      if (BackSessionId != other.BackSessionId) return false;
      if (IsOtg != other.IsOtg) return false;
      if (AdbSercicePort != other.AdbSercicePort) return false;
      // Unknown fields count too, so two messages with identical known fields but different
      // unrecognised data are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      // Starts from 1 and XORs in the hash of each field that is not at its default, so an empty
      // message with no unknown fields hashes to exactly 1; defaults are skipped so Equals and
      // hashing agree on what "absent" means.
      int hash = 1;
      if (Width != 0) hash ^= Width.GetHashCode();
      if (Height != 0) hash ^= Height.GetHashCode();
      if (DeviceName.Length != 0) hash ^= DeviceName.GetHashCode();
      if (RealAndroidId.Length != 0) hash ^= RealAndroidId.GetHashCode();
      if (WMSize.Length != 0) hash ^= WMSize.GetHashCode();
      if (VideoCodec.Length != 0) hash ^= VideoCodec.GetHashCode();
      if (Deviceid.Length != 0) hash ^= Deviceid.GetHashCode();
      if (IsInstallValdeTec != false) hash ^= IsInstallValdeTec.GetHashCode();
      if (InstallValdeTecLastVersion.Length != 0) hash ^= InstallValdeTecLastVersion.GetHashCode();
      if (IsRefreshDirectory != false) hash ^= IsRefreshDirectory.GetHashCode();
      if (CanGetIcon != false) hash ^= CanGetIcon.GetHashCode();
      if (CanSendFileSocket != false) hash ^= CanSendFileSocket.GetHashCode();
      if (ShareId.Length != 0) hash ^= ShareId.GetHashCode();
      if (ConnectType != 0) hash ^= ConnectType.GetHashCode();
      if (Orideviceid.Length != 0) hash ^= Orideviceid.GetHashCode();
      if (ShareType.Length != 0) hash ^= ShareType.GetHashCode();
      if (BackSessionId != 0L) hash ^= BackSessionId.GetHashCode();
      if (IsOtg != false) hash ^= IsOtg.GetHashCode();
      if (AdbSercicePort != 0) hash ^= AdbSercicePort.GetHashCode();
      // Folded in only when present, mirroring Equals, which also compares the unknown-field sets.
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      // Renders the message as diagnostic JSON text through the protobuf JSON formatter.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Routes through the buffer-based writer, which ends up in InternalWriteTo below.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each field is written only when non-default, in ascending field-number order, as a tag
      // followed by the value. The tag is (field number << 3) | wire type: Width is field 1 with
      // varint type 0, giving 1<<3|0 = 8.
      if (Width != 0) {
        output.WriteRawTag(8);
        output.WriteInt32(Width);
      }
      if (Height != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(Height);
      }
      if (DeviceName.Length != 0) {
        // Strings use wire type 2 (length-delimited): DeviceName is field 3, so 3<<3|2 = 26,
        // followed by the UTF-8 length and bytes.
        output.WriteRawTag(26);
        output.WriteString(DeviceName);
      }
      if (RealAndroidId.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(RealAndroidId);
      }
      if (WMSize.Length != 0) {
        output.WriteRawTag(42);
        output.WriteString(WMSize);
      }
      if (VideoCodec.Length != 0) {
        output.WriteRawTag(50);
        output.WriteString(VideoCodec);
      }
      if (Deviceid.Length != 0) {
        output.WriteRawTag(58);
        output.WriteString(Deviceid);
      }
      if (IsInstallValdeTec != false) {
        // Booleans are varints too: field 8 gives 8<<3|0 = 64, and true is written as the single
        // byte 1.
        output.WriteRawTag(64);
        output.WriteBool(IsInstallValdeTec);
      }
      if (InstallValdeTecLastVersion.Length != 0) {
        output.WriteRawTag(74);
        output.WriteString(InstallValdeTecLastVersion);
      }
      if (IsRefreshDirectory != false) {
        output.WriteRawTag(80);
        output.WriteBool(IsRefreshDirectory);
      }
      if (CanGetIcon != false) {
        output.WriteRawTag(88);
        output.WriteBool(CanGetIcon);
      }
      if (CanSendFileSocket != false) {
        output.WriteRawTag(96);
        output.WriteBool(CanSendFileSocket);
      }
      if (ShareId.Length != 0) {
        output.WriteRawTag(106);
        output.WriteString(ShareId);
      }
      if (ConnectType != 0) {
        output.WriteRawTag(112);
        output.WriteInt32(ConnectType);
      }
      if (Orideviceid.Length != 0) {
        output.WriteRawTag(122);
        output.WriteString(Orideviceid);
      }
      if (ShareType.Length != 0) {
        // From field 16 on, the tag no longer fits one varint byte: 16<<3|2 = 130, encoded as 130
        // (low seven bits 2 plus the continuation bit) followed by 1. That is why these fields
        // pass two bytes here and count 2 in CalculateSize.
        output.WriteRawTag(130, 1);
        output.WriteString(ShareType);
      }
      if (BackSessionId != 0L) {
        // Field 17 varint: 17<<3|0 = 136, again two tag bytes.
        output.WriteRawTag(136, 1);
        output.WriteInt64(BackSessionId);
      }
      if (IsOtg != false) {
        output.WriteRawTag(144, 1);
        output.WriteBool(IsOtg);
      }
      if (AdbSercicePort != 0) {
        output.WriteRawTag(152, 1);
        output.WriteInt32(AdbSercicePort);
      }
      // Unrecognised fields are appended after all known ones, so they come out after the known
      // fields whatever their original position in the input.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      // Mirrors InternalWriteTo branch for branch; if one changes without the other, any length
      // prefix computed from this result will no longer match the bytes written.
      int size = 0;
      if (Width != 0) {
        // One tag byte plus the varint size of the value; for example Width 300 costs 1 + 2 = 3
        // bytes, and a negative int32 is sign-extended to 64 bits, so Width -1 costs 1 + 10 = 11.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Width);
      }
      if (Height != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Height);
      }
      if (DeviceName.Length != 0) {
        // Tag byte plus length prefix plus UTF-8 bytes: DeviceName "ab" costs 1 + (1 + 2) = 4.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(DeviceName);
      }
      if (RealAndroidId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(RealAndroidId);
      }
      if (WMSize.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(WMSize);
      }
      if (VideoCodec.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(VideoCodec);
      }
      if (Deviceid.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Deviceid);
      }
      if (IsInstallValdeTec != false) {
        // One tag byte and one byte for the value true; false never reaches here because it is not
        // written.
        size += 1 + 1;
      }
      if (InstallValdeTecLastVersion.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(InstallValdeTecLastVersion);
      }
      if (IsRefreshDirectory != false) {
        size += 1 + 1;
      }
      if (CanGetIcon != false) {
        size += 1 + 1;
      }
      if (CanSendFileSocket != false) {
        size += 1 + 1;
      }
      if (ShareId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ShareId);
      }
      if (ConnectType != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(ConnectType);
      }
      if (Orideviceid.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Orideviceid);
      }
      if (ShareType.Length != 0) {
        // Fields 16 to 19 use two-byte tags, matching the two-byte WriteRawTag calls above.
        size += 2 + pb::CodedOutputStream.ComputeStringSize(ShareType);
      }
      if (BackSessionId != 0L) {
        size += 2 + pb::CodedOutputStream.ComputeInt64Size(BackSessionId);
      }
      if (IsOtg != false) {
        size += 2 + 1;
      }
      if (AdbSercicePort != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(AdbSercicePort);
      }
      if (_unknownFields != null) {
        // Adds the exact size of the preserved unknown fields, which InternalWriteTo also emits.
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(NewDeviceConnect other) {
      // Merging from null leaves this message unchanged.
      if (other == null) {
        return;
      }
      // Only non-default values in the source overwrite this message, so a zero, empty or false
      // field there can never clear a value here: with this.Width 5 and other.Width 0, Width stays
      // 5.
      if (other.Width != 0) {
        Width = other.Width;
      }
      if (other.Height != 0) {
        Height = other.Height;
      }
      if (other.DeviceName.Length != 0) {
        DeviceName = other.DeviceName;
      }
      if (other.RealAndroidId.Length != 0) {
        RealAndroidId = other.RealAndroidId;
      }
      if (other.WMSize.Length != 0) {
        WMSize = other.WMSize;
      }
      if (other.VideoCodec.Length != 0) {
        VideoCodec = other.VideoCodec;
      }
      if (other.Deviceid.Length != 0) {
        Deviceid = other.Deviceid;
      }
      if (other.IsInstallValdeTec != false) {
        IsInstallValdeTec = other.IsInstallValdeTec;
      }
      if (other.InstallValdeTecLastVersion.Length != 0) {
        InstallValdeTecLastVersion = other.InstallValdeTecLastVersion;
      }
      if (other.IsRefreshDirectory != false) {
        IsRefreshDirectory = other.IsRefreshDirectory;
      }
      if (other.CanGetIcon != false) {
        CanGetIcon = other.CanGetIcon;
      }
      if (other.CanSendFileSocket != false) {
        CanSendFileSocket = other.CanSendFileSocket;
      }
      if (other.ShareId.Length != 0) {
        ShareId = other.ShareId;
      }
      if (other.ConnectType != 0) {
        ConnectType = other.ConnectType;
      }
      if (other.Orideviceid.Length != 0) {
        Orideviceid = other.Orideviceid;
      }
      if (other.ShareType.Length != 0) {
        ShareType = other.ShareType;
      }
      if (other.BackSessionId != 0L) {
        BackSessionId = other.BackSessionId;
      }
      if (other.IsOtg != false) {
        IsOtg = other.IsOtg;
      }
      if (other.AdbSercicePort != 0) {
        AdbSercicePort = other.AdbSercicePort;
      }
      // Combines both unknown-field sets, keeping this message's entries and adding the other's.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Delegates to the buffer-based reader, which calls InternalMergeFrom below; reading into an
      // existing message merges rather than replaces.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop; each non-zero tag is the
      // full decoded varint, so multi-byte tags appear here as single numbers such as 130.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any tag not listed, including a known field number sent with an unexpected wire
            // type, is stored in _unknownFields instead of being dropped, so it is written back
            // out later.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // Cases match the tag values written in InternalWriteTo; a field that appears twice in
          // the input ends up with the value read last.
          case 8: {
            Width = input.ReadInt32();
            break;
          }
          case 16: {
            Height = input.ReadInt32();
            break;
          }
          case 26: {
            DeviceName = input.ReadString();
            break;
          }
          case 34: {
            RealAndroidId = input.ReadString();
            break;
          }
          case 42: {
            WMSize = input.ReadString();
            break;
          }
          case 50: {
            VideoCodec = input.ReadString();
            break;
          }
          case 58: {
            Deviceid = input.ReadString();
            break;
          }
          case 64: {
            IsInstallValdeTec = input.ReadBool();
            break;
          }
          case 74: {
            InstallValdeTecLastVersion = input.ReadString();
            break;
          }
          case 80: {
            IsRefreshDirectory = input.ReadBool();
            break;
          }
          case 88: {
            CanGetIcon = input.ReadBool();
            break;
          }
          case 96: {
            CanSendFileSocket = input.ReadBool();
            break;
          }
          case 106: {
            ShareId = input.ReadString();
            break;
          }
          case 112: {
            ConnectType = input.ReadInt32();
            break;
          }
          case 122: {
            Orideviceid = input.ReadString();
            break;
          }
          // Decoded form of the two-byte tag 130, 1 written for field 16.
          case 130: {
            ShareType = input.ReadString();
            break;
          }
          case 136: {
            // Field 17 read back as a varint int64, the counterpart of WriteInt64 above.
            BackSessionId = input.ReadInt64();
            break;
          }
          case 144: {
            IsOtg = input.ReadBool();
            break;
          }
          // Field 19, tag 19<<3|0 = 152; like the other int32 fields it is read as a varint and
          // assigned through the property.
          case 152: {
            AdbSercicePort = input.ReadInt32();
            break;
          }
        }
      }
    }

  }
  #endregion

}
