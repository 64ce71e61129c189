using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ValdeTec.ViewModels
{
    /// <summary>
    /// 切换输入法弹窗：目标是 DeviceId，批量同步时再加上选中的设备。
    /// </summary>
    public partial class SwitchInputWindowViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _windowTitle;

        public string DeviceId;

        /// <summary>
        /// Prepares the window for DeviceId: the title shows how many phones the install will reach,
        /// the selected phones plus DeviceId with batch sync on, otherwise 1.
        /// </summary>
        public void Init()
        {
            int count = 1;
            if (PublicVar.ThisWin?.ViewModel != null && PublicVar.ThisWin.ViewModel.IsBathSync && PublicVar.DevicePage != null)
            {
                var ids = new List<string>(PublicVar.DevicePage.ViewModel.SelectedDeviceIds);
                if (!string.IsNullOrEmpty(DeviceId))
                {
                    ids.Add(DeviceId);
                }
                count = ids.Distinct().Count();
            }
            WindowTitle = MultiLanguageForXAML.LanService.Get("system.changeInput.windowtitle").Replace("{count}", $"{count}");
        }
    }
}
