using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using ValdeTec.UIHandle;

namespace ValdeTec.ViewModels
{
    /// <summary>
    /// 局域网(无线)ADB 网段列表，保存在设置 otgInfo 中，格式 "address:port:true|false:adbServicePort"，逗号分隔。
    /// </summary>
    public partial class WIFIADBViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _windowTitle;

        [ObservableProperty]
        private string _adbServicePortTip;

        [ObservableProperty]
        private bool _isSelectAll;

        [ObservableProperty]
        private ObservableCollection<WIFIADBItem> _wifiInfoList = new ObservableCollection<WIFIADBItem>();

        /// <summary>
        /// Adds a range and saves the list. A range already in the list is not added twice.
        /// </summary>
        public void AddWifiItem(string address, int port, bool isCheck, int adbServicePort)
        {
            if (WifiInfoList.Any(x => x.address == address && x.port == port && x.adbServicePort == adbServicePort))
            {
                return;
            }
            WifiInfoList.Add(NewItem(address, port, isCheck, adbServicePort));
            Save();
        }

        public void RemoveWifiItem(int no)
        {
            var item = WifiInfoList.FirstOrDefault(x => x.no == no);
            if (item != null)
            {
                WifiInfoList.Remove(item);
                Save();
            }
        }

        private WIFIADBItem NewItem(string address, int port, bool isCheck, int adbServicePort)
        {
            int no = WifiInfoList.Count == 0 ? 1 : WifiInfoList.Max(x => x.no) + 1;
            return new WIFIADBItem
            {
                no = no,
                address = address,
                port = port,
                IsCheck = isCheck,
                adbServicePort = adbServicePort,
                // A range's first address with the device port, e.g. "192.168.1.20-192.168.1.20"
                // and 5555 give "192.168.1.20:5555".
                wifiAdress = $"{address.Split('-')[0]}:{port}",
            };
        }

        private void Save()
        {
            UIWindow.Instance.setSetting("otgInfo", string.Join(",", WifiInfoList.Select(x => $"{x.address}:{x.port}:{(x.IsCheck ? "true" : "false")}:{x.adbServicePort}")));
        }
    }

    /// <summary>
    /// 一个要扫描的网段
    /// </summary>
    public partial class WIFIADBItem : ObservableObject
    {
        public int no { get; set; }

        /// <summary>
        /// 网段 "a.b.c.d-a.b.c.e"
        /// </summary>
        public string address { get; set; }

        /// <summary>
        /// 手机 ADB 端口(默认 5555)
        /// </summary>
        public int port { get; set; }

        /// <summary>
        /// 连接这个网段用的 ADB server 端口
        /// </summary>
        public int adbServicePort { get; set; }

        public string wifiAdress { get; set; }

        [ObservableProperty]
        private bool _isCheck;
    }
}
