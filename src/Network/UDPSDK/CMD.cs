namespace ValdeTec.Network.UDPSDK;

/// <summary>
/// Message kind at the head of every frame (int32). A member named after a protobuf message has
/// the 1-based position of that message in UDPMessageReflection's list; the backend link's own
/// commands, which have no message of their name, follow the list from 108.
/// </summary>
public enum CMD
{
    BasisOperate = 4,
    gameBasisOperate = 8,
    executeAutoJs = 16,
    RemoveDevicePhone = 66,
    RemoveDevicePhoneBeShare = 67,
    CurrentAppInfoRequest = 77,
    CurrentAppInfoRespon = 78,
    stopUDP = 85,
    RemoveDevicePhoneTitle = 93,
    BeShareSuccessNotice = 94,
    bindPhoneNotice = 97,
    RemoveUiShare = 106,

    Register = 108,
    NoticeShareed = 109,
    FindTarIsOnline = 110,
    FindTarIsOnlineAndConnect = 111,
    FindTarIsOnlineList = 112,
}
