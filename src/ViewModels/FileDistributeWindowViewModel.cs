/*
 * Holds the bindable state of the multi-file distribution dialog: localized button texts, a
 * save-path hint, per-device items, success, fail and remaining counts, overall progress and an
 * image. The constructor loads the texts and the save-path hint from the shared settings and
 * starts with an empty item list. It then restores the DCIM-path toggle from the stored setting
 * and only afterwards enables write-back, so restoring the toggle does not save it again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValdeTec.Api.Common;
using ValdeTec.Models;
using ValdeTec.UIHandle;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;

namespace ValdeTec.ViewModels
{
    public partial class FileDistributeWindowViewModel : ObservableObject
    {
        /// <summary>
        /// Each [ObservableProperty] field, private or public, gets a generated property named
        /// without the underscore and capitalized, such as _fileItem becoming FileItem, which
        /// raises change notifications for bindings.
        /// </summary>
        [ObservableProperty]
        private List<Model.FileInfo> _fileInfos;
        [ObservableProperty]
        public string _windowTitle;
        [ObservableProperty]
        public string _fileDicText;
        [ObservableProperty]
        public string _stopSendTitle;
        [ObservableProperty]
        public string _confirm;
        [ObservableProperty]
        public string _cancel;
        [ObservableProperty]
        private List<FileItem> _fileItem;
        [ObservableProperty]
        private int _successCount;
        [ObservableProperty]
        public ImageSource _img;
        [ObservableProperty]
        private int _failCount;
        [ObservableProperty]
        private int _surplusCount;
        [ObservableProperty]
        public int _totalProgressBar;
        [ObservableProperty]
        public string _savePathTip;
        /// <summary>
        /// When true, each change to IsImgDCIMPath is written to the settings as "1" or "0".
        /// </summary>
        public bool isChangeBack;
        private bool isImgDCIMPath;
        public bool IsImgDCIMPath
        {
            get
            { return isImgDCIMPath; }
            set
            {
                SetProperty(ref isImgDCIMPath, value);
                if (isChangeBack)
                {
                    UIWindow.Instance.setSetting("isImgDCIMPath", value ? "1" : "0");
                }
            }
        }
        /// <summary>
        /// 多文件下发弹窗ViewModel
        /// </summary>
        public FileDistributeWindowViewModel()
        {
            InitLang();
            InitSavePath();
            FileItem = new List<FileItem>();
            if (!string.IsNullOrEmpty(PublicVar.Setting.isImgDCIMPath) && PublicVar.Setting.isImgDCIMPath == "1")
            {
                IsImgDCIMPath = true;
            }
            // Set only after the restore above, so loading the stored value does not write it
            // back.
            isChangeBack = true;
            Img = ImageSourceHelper.GetFileDistributeWindow();
        }

        public void InitLang()
        {
            Confirm = MultiLanguageForXAML.LanService.Get("global.confirm");
            Cancel = MultiLanguageForXAML.LanService.Get("global.cancel");
            StopSendTitle = MultiLanguageForXAML.LanService.Get("upload.transfer.interrupt");
        }
        public void InitSavePath()
        {
            // An empty path or the default download folder shows just "Download"; any other path
            // is shown with "sdcard" removed, so "sdcard/Movies" becomes "/Movies".
            if (string.IsNullOrEmpty(PublicVar.Setting.fileSavePath) || PublicVar.Setting.fileSavePath == "/storage/emulated/0/Download")
                SavePathTip = "Download";
            else
                SavePathTip = PublicVar.Setting.fileSavePath.Replace("sdcard", "");
        }

    }
}
