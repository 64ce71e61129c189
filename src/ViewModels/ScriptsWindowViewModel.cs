/*
 * A scripts window view model. MapItems lists the names from getAutoJsInfo followed by those from
 * getBatInfo. The other properties hold run settings: a random-pause toggle, a pause range in
 * seconds and a total run count. The constructor builds the list first, then sets defaults of 10
 * and 20 seconds and one run.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ValdeTec.Models;
using ValdeTec.UIHandle;
using ValdeTec.Views.Windows;
using System.Collections.ObjectModel;
using Wpf.Ui.Controls;

namespace ValdeTec.ViewModels
{
    public partial class ScriptsWindowViewModel : ObservableObject
    {
        [ObservableProperty]
        private ObservableCollection<string> _MapItems;

        [ObservableProperty]
        private string _windowTitle;

        [ObservableProperty]
        private ObservableCollection<NumberItem> _fileItem;
        [ObservableProperty]
        private bool _isRandomTime; // 是否随机暂停执行
        [ObservableProperty]
        private int _ranMinTime;     // 最小的暂停时间，单位：秒
        [ObservableProperty]
        private int _ranMaxTime;     // 最大的暂停时间，单位：秒
        [ObservableProperty]
        private int _exectCount;     // 总共执行脚本次数

        public ScriptsWindowViewModel()
        {
            Init();
            RanMinTime = 10; // 默认暂停10秒
            RanMaxTime = 20; // 默认暂停20秒
            ExectCount = 1; // 默认执行次数1
        }

        /// <summary>
        /// Rebuilds the list as a new collection with AutoJs entries before bat entries. A name
        /// found in both sources appears twice.
        /// </summary>
        public void Init()
        {
            MapItems = new ObservableCollection<string>();
            foreach (var item in UIWindow.Instance.getAutoJsInfo())
            {
                MapItems.Add(item.FileName);
            }
            foreach (var item in UIWindow.Instance.getBatInfo())
            {
                MapItems.Add(item.FileName);
            }
        }

    }
}
