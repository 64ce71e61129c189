/*
 * Exposes bindable width, height, DPI and an IsDpi flag, plus plain fields naming the target
 * device by id, number and name.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValdeTec.Views.Windows;

namespace ValdeTec.ViewModels
{
    public partial class ModifySizeViewModel : ObservableObject
    {
        [ObservableProperty]
        int _width;
        [ObservableProperty]
        int _height;
        [ObservableProperty]
        int _dpi;
        [ObservableProperty]
        bool _isDpi;
        /// <summary>
        /// These device fields are not observable, so setting them updates no bound view.
        /// </summary>
        public string deviceId;
        public int deviceNo;
        public string deviceName;
        private string _windowTitle;
        public string WindowTitle
        {
            get => _windowTitle;
            set => SetProperty(ref _windowTitle, value);
        }

    }
}
