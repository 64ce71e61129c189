/*
 * Holds a large set of settings as plain string properties, with no methods, validation or
 * defaults except for apiUrl. On/off switches, counts, ports, paths and key bindings are all
 * strings, so each reader has to parse the text itself and decide what to do with null or an
 * unexpected value. Every property other than apiUrl is null on a new instance.
 */
namespace ValdeTec
{
    public class Setting
    {
        public string host_display_mode { get; set; }

        /// <summary>
        /// refresh_rate and resolving_power pair with the host-prefixed properties just below, but
        /// each is a separate string and nothing keeps the pairs in step.
        /// </summary>
        public string refresh_rate { get; set; }
        public string resolving_power { get; set; }
        public string hostrefresh_rate { get; set; }
        public string hostresolving_power { get; set; }
        public string hostquality { get; set; }
        public string hostsize { get; set; }

        /// <summary>
        /// Both are held as text, so a ratio or count must be parsed before use, and either reads
        /// as null if it was never set.
        /// </summary>
        public string proportion { get; set; }
        public string display_count { get; set; }

        /// <summary>
        /// These two paths are independent, and neither is checked for existence or format here.
        /// </summary>
        public string image_save_path { get; set; }
        public string screencap_save_path { get; set; }
        /// <summary>
        /// Flags like this one are strings rather than bools, so their true and false spellings
        /// depend entirely on whoever writes and reads them.
        /// </summary>
        public string isAutoStart { get; set; }
        public string playDeviceSound { get; set; }
        public string isReceivePC { get; set; }
        public string taskbar { get; set; }
        public string language { get; set; }
        public string isMsgPrompt { get; set; }
        public string bosskey { get; set; }
        /// <summary>
        /// MyHotKey and MyHotKey2 are separate strings, and nothing here stops both from holding
        /// the same binding.
        /// </summary>
        public string MyHotKey { get; set; }
        public string MyHotKey2 { get; set; }

        /// <summary>
        /// Each property in this group is its own string that depends on no other, so they can be
        /// set in any order.
        /// </summary>
        public string back { get; set; }
        public string home { get; set; }
        public string appOverview { get; set; }
        public string swipeLeft { get; set; }
        public string swipeRight { get; set; }
        public string swipeUp { get; set; }
        public string swipeDwn { get; set; }
        public string deviceInfo { get; set; }
        public string otgInfo { get; set; }
        public string adbInfo { get; set; }
        public string autoInstallAPK { get; set; }
        public string autoChangeOtg { get; set; }
        public string size { get; set; }

        public string singleControl { get; set; }
        public string adbhistory { get; set; }
        public string isVoiceTips { get; set; }

        public string isAutoStopScreen { get; set; } //是否自动关闭锁屏

        public string isKeyboardSyn { get; set; }
        public string isDeepColor { get; set; }
        public string isMouseSyn { get; set; }
        public string isEventDelay { get; set; }
        public string isEventRandom { get; set; }
        /// <summary>
        /// This is numeric text with no range, sign or upper limit enforced, so a parser must
        /// handle negative, oversized or non-numeric input.
        /// </summary>
        public string delayMilliSecond { get; set; }
        public string currentCulture { get; set; }
        public string stayAwake { get; set; }
        public string isRightButton { get; set; }

        public string isOldInPut { get; set; } //是否输入滞后
        public string isUseIme { get; set; } //输入法

        public string isBGR { get; set; } //旧输入法
        public string isControlSmall { get; set; } //是否使用固定大小
        public string isStartHard { get; set; } //（废弃）

        /// <summary>
        /// Because the value is stored as text, the listed codes, -1 included, reach callers only
        /// after parsing, and any other string is accepted as well.
        /// </summary>
        public string hardwareDecoderIndex { get; set; } //显卡编号：（GPU没有默认值 -1 N卡0 A卡1 I卡2）


        public string isAutoStartHard { get; set; } //启动时自动识别显卡
        /// <summary>
        /// This is free text rather than an enum, so values beyond the two named codecs can be
        /// stored.
        /// </summary>
        public string videoCodec { get; set; } //视频类型"H.265","H.264"
        public string isAudio { get; set; } //是否开启声音
        public string enterSend { get; set; } //回车发送
        public string startSmallControl { get; set; } //是否开启小窗


        public string isUIGpuSrrtFail { get; set; } //是否开启base窗口
        /// <summary>
        /// The port is held as a string, with no check that it fits the 0 to 65535 range.
        /// </summary>
        public string adbServicePort { get; set; } //adb端口

        public string isNoSocketSend { get; set; } //默认使用adb输入法，还是使用socket发送  

        public string UpdateInfo { get; set; } //弃用
        public string GlobalValue { get; set; } //弃用
        public string syncRotation { get; set; } //弃用
        public string hostTaskbarList { get; set; } //弃用
        public string check { get; set; } //弃用
        public string toolboxInfo { get; set; } //弃用
        public string tc { get; set; } //弃用

        public string ShowDisconnectedDevice { get; set; } //弃用

        public string setWinNoSet { get; set; } //弃用
        public string h265MaxCount { get; set; } //弃用


        public string OrientationAdb { get; set; } //弃用
        public string MyHostKey { get; set; } //弃用
        public string InputFormInfo { get; set; } //弃用
        public string isClearUpScrcpy { get; set; } //弃用

        public string quickTask { get; set; } //快捷任务 -视频 图片

        public string isTrun { get; set; } //继续群控

        public string speechcraftInfo { get; set; } //开始时是否弹出语音引擎

        public string speechcraftInHost { get; set; } //开始时是否弹出语音引擎

        public string realLatest { get; set; } //是否拉取dev版本

        //uiInfo 改为裸投
        public string uiInfo { get; set; } //ui引导页（废弃）

        public string setPause { get; set; } //（废弃字段）

        public string batchInputSeparatorRecord { get; set; } //群控输入分割记录（废弃字段）

        public string isHideLeft { get; set; } //隐藏左边栏（废弃字段）

        public string updateLater { get; set; } //是否稍后更新（废弃字段）
        public string updateLaterInfo { get; set; } //更新文件（废弃字段）

        public string setCloudIsSync { get; set; } //连接云设备无需进入设置（废弃字段）

        public string isGroupMoveDelete { get; set; } //群控文件分发默认删除传输到设备的文件

        public string isDeviceIdKey { get; set; } //快捷键是否包含序列号

        public string fileSavePath { get; set; } //文件管理器设备到PC端默认路径

        public string isImgDCIMPath { get; set; } //文件管理器设备到PC端 是否使用默认的设备拍摄路径

        public string isFollowMain { get; set; } //文件管理器设备到PC端 是否跟随主控窗体移动

        public string isPanelRight { get; set; } //功能面板是否悬停在右侧

        public string showPopup { get; set; } //是否显示应用弹窗

        public string showInfoBarTip { get; set; } //是否显示应用通知

        public string showInstallAppTip { get; set; } //是否显示应用安装提示

        /// <summary>
        /// The whole list lives in one string, and this class defines no separator or list type for
        /// it.
        /// </summary>
        public string noAllowDeviceIds { get; set; } //黑名单

        public string isShowName { get; set; } //列表化--是否显示名称

        public string isShowNo { get; set; } //列表化--是否显示编号

        public string isShowBookMark { get; set; } //列表化--是否显示书签

        public string isShowSmallButton { get; set; } //是否显示设备缩略图

        /// <summary>
        /// The ratio is kept as text, so parsing it as a decimal number can depend on the culture
        /// used.
        /// </summary>
        public string smallRationHeight { get; set; } //设备缩略图的比率

        public string isMainHD { get; set; } //主控全屏时是否最大化

        public string isShowButtonTask { get; set; } //是否最新任务栏隐藏见

        public string isTopMostMain { get; set; } //主控窗体是否置顶

        public string isStartAdbAddress { get; set; } //是否自动切换局域网

        public string startAdbAddress { get; set; } //启动脚本路径

        public string unSelectGroupTurnOn { get; set; } //群控相关的属性对未选中的设备执行操作（如指定自动切换）

        public string isSmallSpeed { get; set; } //是否开启小窗内容显示上传速度

        public string isSmallFps { get; set; } //是否开启小窗内容显示FPS

        public string autoScreenOrientation { get; set; } //是否开启自适应方角


        /// <summary>
        /// The port and its IsStartAdbServerPort flag are independent strings, so a port can be set
        /// while the flag is off or unset.
        /// </summary>
        public string StartAdbServerPort { get; set; } //ADB端SERVER端口

        public string IsStartAdbServerPort { get; set; } //是否开启ADB端SERVER端口

        public string IsAutoPasteFile { get; set; } //自动分发APK自动粘贴到设备安装

        /// <summary>
        /// Base address of the account API (e.g. http://127.0.0.1:5000). Empty means the
        /// VALDETEC_API_URL environment variable is used instead.
        /// </summary>
        public string apiUrl { get; set; } = "";
    }
}
