/*
 * Holds one device's file-transfer entry for binding, with device id, mark number, failure flags,
 * progress and a state icon. IsUIFail, StateIcon, Progress and IsNoShowProgress raise
 * PropertyChanged whenever they are set, so bound controls refresh; DeviceId, MarkNo, IsFail and
 * SendFileCount are plain properties that notify nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ValdeTec.Models
{
    public class FileItem : ObservableObject
    {
        public string DeviceId { get; set; }
        public int MarkNo { get; set; }

        /// <summary>
        /// Unlike IsUIFail, setting IsFail raises no change notification, so it alone never updates
        /// bound controls.
        /// </summary>
        public bool IsFail { get; set; }
        /// <summary>
        /// UI的文件传输状态
        /// </summary>
        private bool isUIFail = false;

        public bool IsUIFail
        {
            get
            {
                return isUIFail;
            }
            set
            {
                isUIFail = value;
                OnPropertyChanged("IsUIFail");
            }
        }

        /// <summary>
        /// 文件需要发送的总数，用于计算失败的时候，让进度条达到100%
        /// </summary>
        public int SendFileCount { get; set; } = 0;
        private System.Windows.Media.ImageSource stateIcon;
        /// <summary>
        /// 状态，用于hover按钮
        /// </summary>
        public System.Windows.Media.ImageSource StateIcon
        {
            get
            {
                return stateIcon; 
            }
            set
            {
                stateIcon = value;
                OnPropertyChanged("StateIcon");
            }
        }
        /// <summary>
        /// 文件传输的进度
        /// </summary>
        private int progress = 0;
        public int Progress
        {
            get { return progress; }
            // The value is stored as given with no range check, and the notification is raised
            // even when the value is unchanged.
            set
            {
                progress = value;
                OnPropertyChanged("Progress");
            }
        }

        private bool isNoShowProgress = false;
        public bool IsNoShowProgress
        {
            get { return isNoShowProgress; }
            set
            {
                isNoShowProgress = value;
                OnPropertyChanged("IsNoShowProgress");
            }
        }
    }
}
