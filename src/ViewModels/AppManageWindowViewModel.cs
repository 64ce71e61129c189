/*
 * Loads the apps installed on one device into a bindable list for a window. Init reads DeviceId,
 * clears the list, asks UIMasterControl for that device's apps, and copies each entry into a new
 * list. While copying, ToImage turns each base64 icon into a frozen image. DeviceId must be set
 * before Init is called.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using ValdeTec.Models;
using ValdeTec.Tools;
using ValdeTec.UIHandle;

namespace ValdeTec.ViewModels
{
    /// <summary>
    /// 应用管理弹窗：列出 DeviceId 设备上安装的应用。
    /// </summary>
    public partial class AppManageWindowViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _windowTitle;

        [ObservableProperty]
        private ObservableCollection<AppManagInfo> _appManagInfos = new ObservableCollection<AppManagInfo>();

        public string DeviceId { get; set; }

        /// <summary>
        /// Lists the apps of DeviceId. The list is replaced when the answer arrives, so a device
        /// change while loading shows the apps of the device asked last.
        /// </summary>
        public async void Init()
        {
            // DeviceId is copied so that, after the await, the code can tell whether it changed
            // while the request was running.
            string deviceId = DeviceId;
            // The list is cleared at once, so an empty id, a null answer or a failed call leaves
            // it empty rather than showing the previous device's apps.
            AppManagInfos = new ObservableCollection<AppManagInfo>();
            if (string.IsNullOrEmpty(deviceId))
            {
                return;
            }
            try
            {
                var items = await UIMasterControl.Instance.getAppManagInfo(deviceId);
                // An answer for an id that is no longer DeviceId is dropped.
                if (deviceId != DeviceId || items == null)
                {
                    return;
                }
                var list = new ObservableCollection<AppManagInfo>();
                foreach (var item in items)
                {
                    list.Add(new AppManagInfo
                    {
                        name = item.name,
                        pagename = item.pagename,
                        activity = item.activity,
                        path = item.path,
                        icon = ToImage(item.icon),
                        IsHide = item.isHide,
                    });
                }
                // A whole new collection is assigned, which raises one property change instead of
                // one per added item.
                AppManagInfos = list;
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed here because an async void method has no caller
                // to pass them to.
                FlashLogger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// The icon comes as base64 image bytes; an empty or unreadable one gives no image.
        /// </summary>
        private static ImageSource ToImage(string icon)
        {
            if (string.IsNullOrEmpty(icon))
            {
                return null;
            }
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the image no longer needs the
                // stream afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(Convert.FromBase64String(icon));
                image.EndInit();
                // Freezing makes the image read-only, so it can be used from threads other than
                // the one that made it.
                image.Freeze();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
