/*
 * Holds saved ADB commands and command history as settings records. Only a command's name and
 * value raise change notifications, so changing its other members does not refresh a bound list.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ValdeTec.Models
{
    /// <summary>
    /// ADB 常用命令：内置(isLocal=false)或用户保存在设置 adbInfo 中的命令。
    /// name 和 value 编辑后列表要刷新，所以带变更通知。
    /// </summary>
    public class AdbInfoItem : ObservableObject
    {
        public long id { get; set; }

        private string _name;
        public string name
        {
            get => _name;
            // SetProperty raises PropertyChanged only when the new name differs from the stored
            // one.
            set => SetProperty(ref _name, value);
        }

        private string _value;
        public string value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public bool isLocal { get; set; }

        public string type { get; set; }
    }

    /// <summary>
    /// ADB 命令历史(设置 adbhistory)
    /// </summary>
    public class AdbHistoryItem
    {
        public long id { get; set; }
        public string value { get; set; }
    }
}
