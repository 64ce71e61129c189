/*
 * Tracks one pull as a bindable row. The toolkit generates FileName and ProgressValue with change
 * notifications, while pullProgress and cts are plain properties.
 */
using System;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ValdeTec.Models
{
    /// <summary>
    /// 从手机拉取到电脑的一个文件的进度行；cts 用于取消这次拉取。
    /// </summary>
    public partial class PullFileItem : ObservableObject
    {
        [ObservableProperty]
        private string _fileName;

        [ObservableProperty]
        private int _progressValue;

        public Progress<int> pullProgress { get; set; }

        /// <summary>
        /// Each item gets its own token source when it is created.
        /// </summary>
        public CancellationTokenSource cts { get; set; } = new CancellationTokenSource();
    }
}
