/*
 * Holds the bindable state of a dialog listing CloudItem entries: the items, a title, a select-all
 * flag, and the confirm and cancel captions, which the constructor fills from the language
 * service.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValdeTec.Models;
using MultiLanguageForXAML;
using System.Collections.ObjectModel;

namespace ValdeTec.ViewModels
{
    public partial class CloudViewModel : ObservableObject
    {
        [ObservableProperty]
        private ObservableCollection<CloudItem> _cloudInfoList;

        [ObservableProperty]
        private string _windowTitle;

        [ObservableProperty]
        private bool _isSelectAll;

        [ObservableProperty]
        public string _confirm;

        [ObservableProperty]
        public string _cancel;

        /// <summary>
        /// Only the button captions are set here; the list, title and select-all flag are left
        /// unset.
        /// </summary>
        public CloudViewModel()
        {
            Confirm = LanService.Get("global.confirm");
            Cancel = LanService.Get("global.cancel");
        }
    }
}
