/*
 * Holds an integer No and a window title for binding, and both raise change notifications when
 * set.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ValdeTec.ViewModels
{
    public partial class ModifyBatteryViewModel : ObservableObject
    {
        [ObservableProperty]
        private int _no;
        private string _windowTitle;
        public string WindowTitle
        {
            get => _windowTitle;
            set => SetProperty(ref _windowTitle, value);
        }

    }
}
