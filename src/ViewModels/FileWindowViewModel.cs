/*
 * Holds the bindable state of the upload dialog, which sends a list of files to devices or
 * installs them when auto-install is on. The constructor stores the mode first, because InitLang
 * picks install or transfer wording from it. It then fills the save-path hint and builds one
 * FileItem per target device, each expecting the full file count. Targets are the devices whose
 * ids are passed in, or the devices selected on the device page when no ids are given. The
 * DCIM-path toggle is restored from settings before write-back is enabled.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValdeTec.Api.Common;
using ValdeTec.Models;
using ValdeTec.UIHandle;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValdeTec.ViewModels
{
    public partial class FileWindowViewModel : ObservableObject
    {
        [ObservableProperty]
        private List<Model.FileInfo> _fileInfos;
        [ObservableProperty]
        public string _windowTitle;
        [ObservableProperty]
        public string _savePathTip;
        [ObservableProperty]
        public string _beSendBtnTitle;
        [ObservableProperty]
        public string _continueSendTitle;
        [ObservableProperty]
        public string _stopSendTitle;
        [ObservableProperty]
        public string _continueFildSendTitle;
        [ObservableProperty]
        public string _confirm;
        [ObservableProperty]
        public string _cancel;
        [ObservableProperty]
        private List<FileItem> _fileItem;
        [ObservableProperty]
        private int _successCount;
        [ObservableProperty]
        private int _failCount;
        [ObservableProperty]
        private int _surplusCount;
        [ObservableProperty]
        public int _totalProgressBar;
        public bool isAutoInstall;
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
        /// 上传文件弹窗ViewModel
        /// </summary>
        public FileWindowViewModel(List<Model.FileInfo> _fileInfos, bool _isAutoInstall = false, List<string> inputDeviceIds = null)
        {
            // Must be assigned before InitLang, which reads it to choose the button texts.
            isAutoInstall = _isAutoInstall;
            this.InitLang();
            this.InitSavePath();
            // Assigned before the loop below, which reads FileInfos.Count for every item, so the
            // list passed in must not be null.
            this.FileInfos = _fileInfos;
            FileItem = new List<FileItem>();
            // With inputDeviceIds given, selection is ignored and only matching ids are added, so
            // an empty id list yields no items. For example, ids {A} with device A unselected and
            // B selected adds only A. Without ids, only devices marked IsSelected are added.
            foreach (var item in PublicVar.DevicePage.ViewModel.DeviceList)
            {
                if (inputDeviceIds != null)
                {
                    if (inputDeviceIds.Contains(item.DeviceId))
                    {
                        FileItem.Add(new FileItem { DeviceId = item.DeviceId, MarkNo = item.MarkNo, SendFileCount = FileInfos.Count });
                    }
                }
                else if (item.IsSelected)
                {
                    FileItem.Add(new FileItem { DeviceId = item.DeviceId, MarkNo = item.MarkNo, SendFileCount = FileInfos.Count });
                }
            }
            if (!string.IsNullOrEmpty(PublicVar.Setting.isImgDCIMPath) && PublicVar.Setting.isImgDCIMPath == "1")
            {
                IsImgDCIMPath = true;
            }
            // Enabled only now, so restoring IsImgDCIMPath above does not write the same value
            // back to the settings.
            isChangeBack = true;
        }

        public void InitLang()
        {
            Confirm = MultiLanguageForXAML.LanService.Get("global.confirm");
            Cancel = MultiLanguageForXAML.LanService.Get("global.cancel");

             // Install mode uses the install keys, including the retry-failed-devices text;
             // otherwise the matching transfer keys are used.
             if (this.isAutoInstall)
                {
                    BeSendBtnTitle = MultiLanguageForXAML.LanService.Get("upload.install.start");
                    StopSendTitle = MultiLanguageForXAML.LanService.Get("upload.install.interrupt");
                    ContinueSendTitle = MultiLanguageForXAML.LanService.Get("upload.install.continue");
                    ContinueFildSendTitle = MultiLanguageForXAML.LanService.Get("upload.install.onlyReinstallFailedDevice");
                }
                else
                {
                    BeSendBtnTitle = MultiLanguageForXAML.LanService.Get("upload.transfer.start");
                    StopSendTitle = MultiLanguageForXAML.LanService.Get("upload.transfer.interrupt");
                    ContinueSendTitle = MultiLanguageForXAML.LanService.Get("upload.transfer.continue");
                    ContinueFildSendTitle = MultiLanguageForXAML.LanService.Get("upload.transfer.onlyReinstallFailedDevice");
                }
        }
        public void InitSavePath()
        {
            // An empty path or the default download folder shows "Download"; any other path has
            // "sdcard" removed, so "sdcard/Movies" becomes "/Movies".
            if (string.IsNullOrEmpty(PublicVar.Setting.fileSavePath) || PublicVar.Setting.fileSavePath == "/storage/emulated/0/Download")
                this.SavePathTip = "Download";
            else
                this.SavePathTip = PublicVar.Setting.fileSavePath.Replace("sdcard", "");
        }
    }
}
