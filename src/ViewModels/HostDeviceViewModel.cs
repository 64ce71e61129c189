/*
 * Holds the display state of one host device: identity, connection type, video size, button list,
 * visibility flags, recording and game flags, and grid position. Most properties are generated
 * from the [ObservableProperty] fields, and a few are written by hand with the same change
 * notification. Setting IsOriResolution or CurrentIsFull also copies the value into a static
 * field, so the last value set on any instance is what all instances see there. Setting
 * CountGlpbal rebuilds the ShowNameBar text. The constructor loads localized Confirm and Cancel
 * strings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValdeTec.Models;
using MultiLanguageForXAML;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace ValdeTec.ViewModels
{
    public partial class HostDeviceViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _deviceId;
        [ObservableProperty]
        private string _name;
        [ObservableProperty]
        private string _connectType;
        [ObservableProperty]
        private string _resolvingPower;
        [ObservableProperty]
        private int _number;
        /// <summary>
        /// oriWidth and ortHeight are plain fields, so changing them raises no property-changed
        /// notification.
        /// </summary>
        public int oriWidth;
        public int ortHeight;
        [ObservableProperty]
        private int _videoWidth;
        [ObservableProperty]
        private int _videoHeight;
        [ObservableProperty]
        private ObservableCollection<HostButtonItem> _hostButtonList;
        public bool IsShowButtonTask
        {
            get { return _isShowButtonTask; }
            set { SetProperty(ref _isShowButtonTask, value); }
        }
        private bool _isShowButtonTask;
        [ObservableProperty]
        private bool _isShowNameTitle;
        [ObservableProperty]
        private bool _isShowNameBar;
        [ObservableProperty]
        private bool _isRecordMode;
        [ObservableProperty]
        private bool _isRecording;
        [ObservableProperty]
        private string _recordingText;

        [ObservableProperty]
        private bool _isGameing;
        [ObservableProperty]
        private bool _isUIGameing;
        [ObservableProperty]
        private bool _isUIStopGameing;

        public bool IsOriResolution
        {
            get { return _isOriResolution; }
            set
            {
                // The static copy is written before SetProperty, and even when the value is
                // unchanged.
                GogleIsOriResolution = value;
                SetProperty(ref _isOriResolution, value);
            }
        }
        public bool CurrentIsFull
        {
            get { return _currentIsFull; }
            set
            {
                GogleCurrentIsFull = value;
                SetProperty(ref _currentIsFull, value);
            }
        }
        private bool _isOriResolution;
        private bool _currentIsFull;
        /// <summary>
        /// These statics are shared by every instance, so the last writer wins.
        /// </summary>
        public static bool GogleIsOriResolution;
        public static bool GogleCurrentIsFull;
        private Orientation _stackPanelOrientation;
        private int _countGlpbal;

        /// <summary>
        /// The grid position starts at column 1, row 0.
        /// </summary>
        [ObservableProperty]
        private int _gridColumn = 1;
        [ObservableProperty]
        private int _gridRow;
        [ObservableProperty]
        public string _confirm;
        [ObservableProperty]
        public string _cancel;
        [ObservableProperty]
        private int _angle;
        /// <summary>
        /// This is a plain field with no change notification.
        /// </summary>
        public string TitleBarActualHeight;
        [ObservableProperty]
        private string _showNameBar;
        public Orientation StackPanelOrientation
        {
            get { return _stackPanelOrientation; }
            set
            {
                // It notifies only on an actual change, using the property name as a literal
                // string.
                if (_stackPanelOrientation!=value)
                {
                    _stackPanelOrientation = value;
                    OnPropertyChanged("StackPanelOrientation");
                }
            }
        }

        public int CountGlpbal
        {
            get { return _countGlpbal; }
            set
            {
                SetProperty(ref _countGlpbal, value);
                // ShowNameBar is rebuilt on every set, even if the count did not change, and uses
                // the current Name and ConnectType; for example, "A", "USB" and 30 give
                // "A|USB|fps: 30". Changing Name alone does not refresh it until the next count is
                // set.
                ShowNameBar =$"{Name}|{ConnectType}|fps: {CountGlpbal}";
            }
        }

        
        public HostDeviceViewModel()
        {
            // These strings are read once, when the instance is created.
            Confirm = LanService.Get("global.confirm");
            Cancel = LanService.Get("global.cancel");
        }

    }
}
