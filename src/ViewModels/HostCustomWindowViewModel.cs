/*
 * Builds the ordered list of taskbar items shown in the host customization window from the saved
 * setting. The constructor runs Init once. Init parses the JSON in
 * PublicVar.Setting.hostTaskbarList, or uses a new list built from DevicePage.defaultHots when the
 * setting is empty or parsing throws. It keeps that raw list in CurrentHostTaskbarListDefault. It
 * then maps each entry to a HostCustomItem, gets the icon and label from
 * PublicVar.DevicePage.SwitchLabel, and publishes the items sorted by Sort.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValdeTec.Models;
using ValdeTec.Tools;
using ValdeTec.Views.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ValdeTec.ViewModels
{
    public partial class HostCustomWindowViewModel : ObservableObject
    {
        public HostCustomWindowViewModel()
        {
            Init();
        }

        [ObservableProperty]
        public string _windowTitle;

        [ObservableProperty]
        private ObservableCollection<HostCustomItem> _hostTaskbarList;
        public List<HostTaskbarList> CurrentHostTaskbarListDefault;

        public void Init()
        {
            List<HostTaskbarList> hostTaskbarList;
            if (!String.IsNullOrEmpty(PublicVar.Setting.hostTaskbarList))
            {
                try
                {
                    hostTaskbarList = JsonHelper.ToObject<List<HostTaskbarList>>(PublicVar.Setting.hostTaskbarList);
                }
                catch
                {
                    // Any parse exception is swallowed, so a corrupt setting silently falls back
                    // to the defaults.
                    hostTaskbarList = DevicePage.defaultHots.ToList();
                }
            }
            else
            {
                hostTaskbarList = DevicePage.defaultHots.ToList();
            }

            // This is the same list instance used to build the items below, not a separate copy.
            CurrentHostTaskbarListDefault = hostTaskbarList;

            // When the list is null, HostTaskbarList keeps its previous value, which is null on
            // the first call.
            if (hostTaskbarList != null)
            {
                List<HostCustomItem> deviceHostButtonList = new List<HostCustomItem>();
                foreach (var host in hostTaskbarList)
                {
                    HostCustomItem deviceHostButtonItem = new HostCustomItem()
                    {
                        IsActive = host.isActive,
                        Name = host.name,
                        Sort = host.sort,
                    };
                    string icon = null;
                    string label = null;
                    HostBasisOperateType type = HostBasisOperateType.Empty;
                    // SwitchLabel fills icon and label through ref parameters; the type it returns
                    // is not used here.
                    PublicVar.DevicePage.SwitchLabel(host.name, ref icon, ref type, ref label);
                    deviceHostButtonItem.Icon = icon;
                    deviceHostButtonItem.Label = label;
                    deviceHostButtonList.Add(deviceHostButtonItem);
                }

                // OrderBy is stable, so items with equal Sort keep their source order; for
                // example, sorts 2, 1, 1 come out as the two 1s in list order, then the 2.
                HostTaskbarList = new ObservableCollection<HostCustomItem>(deviceHostButtonList.OrderBy(x => x.Sort));
            }
        }
    }
}
