namespace ValdeTec.Model;

/// <summary>
/// How a phone reaches this program: USB cable (0), adb over the network, or a cloud phone.
/// </summary>
public enum ConnectType
{
    USB = 0,
    OTG = 1,
    Cloud = 2,
}

/// <summary>
/// Basic actions sent to phones. The numbers travel in recordings and share messages.
/// </summary>
public enum BasisOperateType
{
    Back = 0,
    Home = 1,
    RecentTasks = 2,
    VolumeAdd = 3,
    VolumeReduce = 4,
    Power = 5,
    StopScreen = 6,
    OpenScreen = 7,
    Keyboard = 8,
}

/// <summary>
/// Kind of one recorded step; a recording is replayed by calling the same operation again.
/// </summary>
public enum RecordOperateType
{
    bathBasisOperate = 0,
    gameBasisOperate = 1,
    bathScreenshot = 2,
    executeAutoJs = 3,
    bathPointerEvent = 4,
    SendText = 5,
}

/// <summary>
/// Pointer events and gestures sent to phones.
/// </summary>
public enum PointerEventType
{
    DOWN = 0,
    Up = 1,
    Move = 2,
    WheelUp = 3,
    WheelDown = 4,
    ZoomIn = 5,
    ZoomOut = 6,
    SlideUp = 7,
    SlideDown = 8,
    SlideLeft = 9,
    SlideRight = 10,
}

/// <summary>
/// The app in the foreground of a phone, read from "dumpsys window".
/// </summary>
public class AppInfo
{
    public string packName { get; set; }
    public string activity { get; set; }
    public string detail { get; set; }
}

/// <summary>
/// Actions of the app manager.
/// </summary>
public enum AppManagInfoType
{
    start = 0,
    stop = 1,
    unstall = 2,
    delete = 3,
}
