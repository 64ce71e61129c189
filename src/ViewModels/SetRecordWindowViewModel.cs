/*
 * A view model for the run settings of one recorded operation. The constructor strips
 * MainWindow.RecordSuffix from the given name and sets defaults of a 3 to 6 second pause and 10
 * runs. It then calls Init to collect the target devices and lists every recorded file name, also
 * without the suffix. Init reads PublicVar.DevicePage, so that page must exist before
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ValdeTec.Models;
using ValdeTec.UIHandle;
using ValdeTec.Views.Windows;
using System.Collections.ObjectModel;
using Wpf.Ui.Controls;

namespace ValdeTec.ViewModels
{
    public partial class SetRecordWindowViewModel : ObservableObject
    {
        [ObservableProperty]
        private ObservableCollection<string> _MapItems;

        [ObservableProperty]
        private string _fileNameText;

        [ObservableProperty]
        private string _windowTitle;

        [ObservableProperty]
        private string _selectCount;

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

        public SetRecordWindowViewModel(string fileName)
        {
            // Writes the backing field directly, so no PropertyChanged fires here. Replace removes
            // every occurrence of the suffix, not just a trailing one.
            _fileNameText = fileName.Replace(MainWindow.RecordSuffix, "");
            RanMinTime = 3; // 默认暂停3秒
            RanMaxTime = 6; // 默认暂停6秒
            ExectCount = 10; // 默认执行次数10
            Init();
            // Names are stripped the same way as FileNameText, so the shown entries match its
            // format.
            MapItems = new ObservableCollection<string>();
            foreach (var item in UIWindow.Instance.getRecordOperateInfo())
            {
                MapItems.Add(item.FileName.Replace(MainWindow.RecordSuffix, ""));
            }
        }

        public void Init()
        {
            List<NumberItem> selectItems = new List<NumberItem>();
            foreach (var item in PublicVar.DevicePage.ViewModel.DeviceList)
            {
                // The host is always included, even when it is not ticked.
                if (item.IsSelected || item.IsHost)
                {
                    selectItems.Add(new NumberItem() { DeviceId = item.DeviceId, Number = item.MarkNo });
                }
            }
            FileItem = new ObservableCollection<NumberItem>(selectItems);
            // Fills the localized template's {count} token. For example, two selected devices plus
            // the host give 3.
            SelectCount = MultiLanguageForXAML.LanService.Get("group.selectedCount").Replace("{count}", selectItems.Count + "");
        }
    }
}
