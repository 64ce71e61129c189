/*
 * Builds the two lists an ADB command window binds to: a history of command strings read from the
 * saved adbhistory setting, and quick-command items made from the static DefaultInfoItems followed
 * by those saved in the adbInfo setting. All the work happens once, in the constructor, which
 * replaces both observable collections.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValdeTec.Models;
using ValdeTec.Tools;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ValdeTec.ViewModels
{
    public partial class ADBWindowViewModel : ObservableObject
    {
        [ObservableProperty]
        private ObservableCollection<AdbInfoItem> _AdbInfoItems;

        [ObservableProperty]
        private ObservableCollection<string> _AdbHistoryItems;



        [ObservableProperty]
        public string _windowTitle;

        [ObservableProperty]
        public string _selectedItem;

        /// <summary>
        /// Static, so it is shared by every instance and also read by the device list's context
        /// menu; while it is null, only the saved items appear.
        /// </summary>
        public static List<AdbInfoItem> DefaultInfoItems;

        public List<AdbHistoryItem> CurrentAdbHistoryItem;



        public ADBWindowViewModel()
        {
            CurrentAdbHistoryItem = JsonHelper.ToObject<List<AdbHistoryItem>>(PublicVar.Setting.adbhistory);
            List<string> currentAdbHistoryString = new List<string>();

            // If the setting yields null, the history starts empty; only each entry's value string
            // is kept for display.
            if (CurrentAdbHistoryItem != null)
            {
                foreach (var item in CurrentAdbHistoryItem)
                {
                    currentAdbHistoryString.Add(item.value);
                }
            }
            AdbHistoryItems = new ObservableCollection<string>(currentAdbHistoryString);

            // 创建 adbInfoItems 集合

            List<AdbInfoItem> newList = new List<AdbInfoItem>();
            // Defaults are added first, so saved entries always follow them, and duplicates are
            // not removed.
            if (DefaultInfoItems != null)
            {
                newList.AddRange(DefaultInfoItems);

            }
            var CurrentadbInfo = JsonHelper.ToObject<List<AdbInfoItem>>(PublicVar.Setting.adbInfo);
            if (CurrentadbInfo != null && CurrentadbInfo.Count > 0)
            {
                newList.AddRange(CurrentadbInfo);
            }

            AdbInfoItems = new ObservableCollection<AdbInfoItem>(newList);
        }




    }
}
