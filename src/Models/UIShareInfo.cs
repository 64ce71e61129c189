/*
 * Holds one share record for binding: name and IsSuccess notify on change, while sessionId and
 * shareCount are plain properties set without notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ValdeTec.Models
{
    /// <summary>
    /// 共享卡片中的一条共享记录；IsSuccess 由后续通知改写，所以带变更通知。
    /// </summary>
    public partial class UIShareInfo : ObservableObject
    {
        private string _name;
        public string name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public long sessionId { get; set; }

        public int shareCount { get; set; }

        [ObservableProperty]
        private bool _isSuccess;
    }
}
