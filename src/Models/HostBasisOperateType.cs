/*
 * Lists the toolbar actions as an enum with implicit values counting up from 0. ScreenDims is 0,
 * and inserting a member renumbers every member after it.
 */
namespace ValdeTec.Models
{
    /// <summary>
    /// 主控工具栏按钮的操作
    /// </summary>
    public enum HostBasisOperateType
    {
        ScreenDims, Empty, Home, Back, VolumeAdd, VolumeReduce, RecentTasks, UpSlide, DownSlide, LeftSlide, RightSlide,
        Restart, ShutDown, Wallpaper, GetClipboard, SetClipboard, Keyboard, Rotate, Upload, UploadApk, Screenshot,
        LockScreen, ADB, AppManage, ChangeInput, Speechcraft, MapKeyboard, Maximized, Normal, Custom, UoHostDevice,
        NextHostDevice, ModifyNumber
    }
}
