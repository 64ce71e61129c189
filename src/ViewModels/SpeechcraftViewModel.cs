/*
 * Holds the script dialog's title and the list of scripts shown; the collection starts empty so
 * bindings never see null before the opener fills it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ValdeTec.Sqllite.Entities;

namespace ValdeTec.ViewModels
{
    /// <summary>
    /// 话术弹窗：SpeechcraftInfoList 由打开者通过 UISpeechcraft.getSpeechcraft() 填入，增删改后重新读取。
    /// </summary>
    public partial class SpeechcraftViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _windowTitle;

        [ObservableProperty]
        private ObservableCollection<Speechcraft> _speechcraftInfoList = new ObservableCollection<Speechcraft>();
    }
}
