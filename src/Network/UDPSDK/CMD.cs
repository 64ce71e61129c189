namespace ValdeTec.Network.UDPSDK;

/// <summary>
/// Message kind at the head of every frame (int32). A member named after a protobuf message has
/// the 1-based position of that message in UDPMessageReflection's list.
/// </summary>
public enum CMD
{
    NewDeviceConnect = 1,
    ScreencapMes = 2,
    BasisOperate = 4,
    gameBasisOperate = 8,
    bathPointerEvent2 = 9,
    SendControlCommand = 13,
    executeAutoJs = 16,
    BatEnd = 65,
    RemoveDevicePhone = 66,
    RemoveDevicePhoneBeShare = 67,
    AutoJsEnd = 76,
    CurrentAppInfoRequest = 77,
    CurrentAppInfoRespon = 78,
    stopUDP = 85,
    RemoveDevicePhoneTitle = 93,
    BeShareSuccessNotice = 94,
    bindPhoneNotice = 97,
    RemoveUiShare = 106,
}
