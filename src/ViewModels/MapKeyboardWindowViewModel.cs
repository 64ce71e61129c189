/*
 * A view model that lists, in MapItems, the file names returned by
 * UIWindow.Instance.getMapKeyInfo(). The list is filled at construction and rebuilt each time Init
 * is called. DeviceId and CurrentAdbHistoryItem are plain fields that callers set, and changing
 * them raises no change notification.
 */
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
    public partial class MapKeyboardWindowViewModel : ObservableObject
    {
        [ObservableProperty]
        private ObservableCollection<string> _MapItems;

        [ObservableProperty]
        public string _windowTitle;

        public string DeviceId;

        public List<AdbHistoryItem> CurrentAdbHistoryItem;

        public MapKeyboardWindowViewModel()
        {
            MapItems = new ObservableCollection<string>();
            foreach (var item in UIWindow.Instance.getMapKeyInfo())
            {
                MapItems.Add(item.FileName);
            }
        }

        /// <summary>
        /// Assigns a new collection rather than clearing the old one, so bound views get a single
        /// MapItems change and files that have gone drop out.
        /// </summary>
        public void Init()
        {
            MapItems = new ObservableCollection<string>();
            foreach (var item in UIWindow.Instance.getMapKeyInfo())
            {
                MapItems.Add(item.FileName);
            }
        }

    }
}
