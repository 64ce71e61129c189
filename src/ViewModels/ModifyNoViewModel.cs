/*
 * Holds a MinNo and MaxNo integer pair and a window title, each raising change notifications for
 * binding.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ValdeTec.ViewModels
{
    public partial class ModifyNoViewModel : ObservableObject
    {
        [ObservableProperty]
        private int _minNo;
        [ObservableProperty]
        private int _maxNo;
        private string _windowTitle;
        public string WindowTitle
        {
            get => _windowTitle;
            set => SetProperty(ref _windowTitle, value);
        }

    }
}
