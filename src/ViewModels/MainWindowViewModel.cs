/*
 * View model for the main window, exposing bindable state through CommunityToolkit
 * source-generated properties plus hand-written setters. RequestBanner fetches ads over HTTP and
 * hands them to bri on the UI thread. bri builds a carousel list padded with wrap-around copies,
 * and Pre, Next and a 4-second timer step through it. The settings properties persist through
 * UIWindow.Instance.setSetting and push changes to pages and windows only while isChangeBack is
 * true. The Set*UI and Set* methods clear that flag so a stored value can be shown without being
 * written back, then set it true.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValdeTec.Sqllite;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using ValdeTec.Models;
using ValdeTec.Views.Pages;
using ValdeTec.Views.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using ValdeTec.Controls;
using MultiLanguageForXAML;
using Wpf.Ui.Mvvm.Contracts;
using System.Threading;
using Wpf.Ui.Common;
using Wpf.Ui.Appearance;
using System.Net.Http;
using ValdeTec.Sqllite.Model;

namespace ValdeTec.ViewModels
{
    public partial class MainWindowViewModel : ObservableObject
    {
        /// <summary>
        /// Each [ObservableProperty] field produces a public property (for example
        /// ApplicationTitle) whose setter raises PropertyChanged only when the value changes.
        /// </summary>
        [ObservableProperty]
        private string? _applicationTitle = string.Empty;

        [ObservableProperty]
        private string? _verison = string.Empty;

        [ObservableProperty]
        bool _isShowBanner = false;

        [ObservableProperty]
        bool _isHideNumberFrame = false;

        [ObservableProperty]
        private string _userName = string.Empty;

        [ObservableProperty]
        ObservableCollection<LangItem> _langList;

        [ObservableProperty]
        ObservableCollection<RecordIngItem> _recordIngList;

        [ObservableProperty]
        ObservableCollection<RecordIngItem> _autojsIngList;

        [ObservableProperty]
        ObservableCollection<UIShareInfo> _shareList;

        [ObservableProperty]
        ObservableCollection<UIShareInfo> _sharedList;

        [ObservableProperty]
        ImageSource _selectedLangImg;

        [ObservableProperty]
        string _smallControlImg;

        [ObservableProperty]
        ObservableCollection<GroupItem> _groupList;
        [ObservableProperty]
        ObservableCollection<GroupItem> _groupList2;

        [ObservableProperty]
        string _confirm;

        [ObservableProperty]
        string _cancel;

        [ObservableProperty]
        BitmapFrame _imgUrl;

        [ObservableProperty]
        BitmapFrame _scanCode;

        [ObservableProperty]
        bool _isUIShowSelected;

        [ObservableProperty]
        bool _isUIShowNoSelected;

        [ObservableProperty]
        public SymbolRegular _showDrawerImg;

        [ObservableProperty]
        public double _leftGridMinHeight;

        [ObservableProperty]
        public string _syncCount;

        [ObservableProperty]
        bool _isVip;

        /// <summary>
        /// The navigation service is not stored and nothing is initialised, so every collection
        /// field here stays null until something assigns it.
        /// </summary>
        public MainWindowViewModel(INavigationService navigationService)
        {
        }

        /// <summary>
        /// Builds the ads URL from the API base and the current culture (empty when unset) and
        /// sends a GET with a 60-second timeout. On a success status it stores the parsed result in
        /// currentAds. Non-success codes and any exception are logged and not rethrown, so callers
        /// never see a failure.
        /// </summary>
        public async Task RequestBanner()
        {
            try
            {
                string lang = PublicVar.Setting.currentCulture ?? "";
                string baseurl = await GrpcAgentService.RequestHelper.GetAPI();
                string url = $"{baseurl}/web/ads?lang={lang}";
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.ConnectionClose = true;
                client.Timeout = TimeSpan.FromSeconds(60);

                HttpResponseMessage response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    currentAds = ValdeTec.Tools.JsonHelper.ToObject<ValdeTec.Models.Ads>(result);
                    // bri replaces bound collections, so it is marshalled onto the window's UI
                    // thread.
                    ControlExtensions.InvokeOnUiThreadIfRequired(PublicVar.ThisWin, (System.Action)bri);
                }
                else
                {
                    FlashLogger.Error($"ADS HTTP GET request failed with status code {response.StatusCode}", null);
                }
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// Turns currentAds into carousel data. If currentAds is null, the first access throws and
        /// the outer catch swallows it, leaving IsShowBanner and the lists unchanged.
        /// </summary>
        void bri()
        {
            try
            {
                if (currentAds.ads != null && currentAds.ads.Count>0)
                {
                    IsShowBanner = true;
                }
                else
                {
                    IsShowBanner = false;
                    return;
                }

                List<string> sourcesLst = new();
                foreach (var item in currentAds.ads)
                {
                    sourcesLst.Add(item.img);
                }
                // The dot list holds exactly one entry per ad image, taken before the padding
                // below is added.
                DotCollection = new ObservableCollection<string>(sourcesLst);
                // Pads both ends so the carousel can wrap. For ads A,B,C the dots are [A,B,C] and
                // PicUrl becomes [C,A,B,C,A] with picCount 5. For a single ad A, PicUrl is
                // [A,A,A].
                sourcesLst.Insert(0, sourcesLst[sourcesLst.Count - 1]);
                // After the insert, index 1 holds the original first image.
                sourcesLst.Add(sourcesLst[1]);

                picCount = sourcesLst.Count();
                try
                {
                    PicUrl = new ObservableCollection<string>(sourcesLst);
                }
                catch (Exception)
                {
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Length of the padded PicUrl; Pre and Next use picCount-1 (last copy) and picCount-2
        /// (last real image) to wrap.
        /// </summary>
        private int picCount;

        [ObservableProperty]
        private ObservableCollection<string> picUrl;

        [ObservableProperty]
        private ObservableCollection<string> dotCollection;

        [ObservableProperty]
        private int selectedPicIndex;

        [ObservableProperty]
        private int selectedDotIndex;

        /// <summary>
        /// Steps back one image. From index 0 (the front copy) it jumps to picCount-2 before
        /// decrementing. With picCount 5, index 0 becomes 3 and then 2, so C is followed by B.
        /// Errors, such as PicUrl being null before any banner loads, are swallowed.
        /// </summary>
        [RelayCommand]
        private void Pre()
        {

            try
            {

                if (SelectedPicIndex <= 0)
                {
                    SelectedPicIndex = picCount - 2;
                }
                SelectedPicIndex--;

                if (DotCollection != null)
                {
                    // IndexOf returns the first match, so if two ads share an image the dot always
                    // points at the earlier one.
                    SelectedDotIndex = DotCollection.IndexOf(PicUrl[SelectedPicIndex]);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Steps forward one image. A negative index, such as a list with no selection, becomes
        /// picCount-2. From the end copy (picCount-1) it resets to 1 before incrementing. With
        /// picCount 5, index 3 goes to 4 (copy of A), and the next call goes 4 to 1 to 2 (B).
        /// </summary>
        [RelayCommand]
        private void Next()
        {
            try
            {
                if (SelectedPicIndex < 0)
                {
                    SelectedPicIndex = picCount - 2;
                }
                if (SelectedPicIndex == (picCount - 1))
                {
                    SelectedPicIndex = 1;
                }
                SelectedPicIndex++;

                if (DotCollection != null)
                {
                    SelectedDotIndex = DotCollection.IndexOf(PicUrl[SelectedPicIndex]);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Syncs both indices to a picked image. For a padded image PicUrl.IndexOf finds the first
        /// occurrence, so with [C,A,B,C,A] picking C selects index 0, the front copy.
        /// </summary>
        [RelayCommand]
        private void PicChanged(string obj)
        {
            try
            {
                SelectedPicIndex = PicUrl.IndexOf(obj);
                SelectedDotIndex = DotCollection.IndexOf(obj);
            }
            catch (Exception)

            {
            }


        }
        /// <summary>
        /// Starts on index 1, the first real image, then calls Next every 4 seconds. The loop only
        /// ends when the timer is disposed, and this local timer never is.
        /// </summary>
        [RelayCommand]
        private async Task CarouselListBoxLoaed()
        {
            SelectedPicIndex = 1;
            PeriodicTimer Timer = new PeriodicTimer(TimeSpan.FromMilliseconds(4000));
            while (await Timer.WaitForNextTickAsync())
            {
                Next();
            }
        }
        bool isNormal = true;
        /// <summary>
        /// Plain notifying property with no persistence; it raises PropertyChanged even when the
        /// value is unchanged.
        /// </summary>
        public bool IsNormal
        {
            get { return isNormal; }
            set
            {
                this.isNormal = value;
                OnPropertyChanged(nameof(IsNormal));
            }
        }
        bool isStartSmallControl = false;
        /// <summary>
        /// SetProperty notifies only on change, but the side effects below run on every set while
        /// isChangeBack is true. They save the flag, add or remove the small control, recompute the
        /// header height after that change, recolour the cards and show a localised message.
        /// </summary>
        public bool IsStartSmallControl
        {
            get { return isStartSmallControl; }
            set
            {

                SetProperty(ref isStartSmallControl, value);
                    if (isChangeBack)
                    {
                        UIWindow.Instance.setSetting("startSmallControl", value ? "1" : "0");

                        if (value)
                        {
                            PublicVar.DevicePage.AddSmallControl();
                        }
                        else
                        {
                            PublicVar.DevicePage.RemoveSmallControl();
                        }

                        PublicVar.DevicePage.SetHeaderHeight();
                        PublicVar.ThisWin?.ChangeCardClor();
                        if (value)
                        {
                            PublicVar.ShouTitle(LanService.Get("system.isStartSmall.start"));
                        }
                        else
                        {
                            PublicVar.ShouTitle(LanService.Get("system.isStartSmall.end"));
                        }
                    }
            }
        }
        bool isBathSync = false;
        /// <summary>
        /// Turning batch sync on or off also sets mouse and keyboard sync to the same value. It
        /// updates SyncCount to the number of selected devices or "-", refreshes the titles of any
        /// visible tool windows, and marks each device.
        /// </summary>
        public bool IsBathSync
        {
            get { return isBathSync; }
            set
            {
                SetProperty(ref isBathSync, value);
                    if (isChangeBack)
                    {
                        // isChangeBack is still true here, so these setters also persist
                        // isMouseSyn and isKeyboardSyn.
                        IsMouseSyn = value;
                        IsKeyboardSyn = value;
                        if (value)
                        {
                            SyncCount = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count.ToString();
                        }
                        else
                        {
                            SyncCount = "-";
                        }

                        PublicVar.ThisWin?.ChangeCardClor();

                        InputForm.InputFormDevice?.InitTitle();
                        if (PublicVar.ADBWindow != null && PublicVar.ADBWindow.IsVisible)
                        {
                            PublicVar.ADBWindow.CheckTitle();
                        }
                        if (PublicVar.AppManageWindow != null && PublicVar.AppManageWindow.IsVisible)
                        {
                            PublicVar.AppManageWindow.CheckTitle();
                        }
                        if (PublicVar.SwitchInputWindow != null && PublicVar.SwitchInputWindow.IsVisible)
                        {
                            PublicVar.SwitchInputWindow.CheckTitle();
                        }

                        // A device shows the batch-sync marker only when batch sync is on and that
                        // device is selected; otherwise it is cleared.
                        foreach (var item in PublicVar.DevicePage.ViewModel.DeviceList)
                        {
                            if (isBathSync)
                            {
                                if (item.IsSelected)
                                {
                                    item.IsShowBathSync = true;
                                }
                                else
                                {
                                    item.IsShowBathSync = false;
                                }
                            }
                            else
                            {
                                item.IsShowBathSync = false;
                            }
                        }
                        if (value)
                        {
                            PublicVar.ShouTitle(LanService.Get("system.isBathSync.start"));
                        }
                        else
                        {
                            PublicVar.ShouTitle(LanService.Get("system.isBathSync.end"));
                        }
                    }
            }
        }
        bool isMouseSyn = false;
        /// <summary>
        /// Notifies on every set. It persists "1" or "0" only while isChangeBack is true.
        /// </summary>
        public bool IsMouseSyn
        {
            get { return isMouseSyn; }
            set
            {
                this.isMouseSyn = value;
                OnPropertyChanged(nameof(IsMouseSyn));
                if (isChangeBack)
                {
                    if (isMouseSyn)
                    {
                        UIWindow.Instance.setSetting("isMouseSyn", "1");
                    }
                    else
                    {
                        UIWindow.Instance.setSetting("isMouseSyn", "0");
                    }

                }
            }
        }
        bool isKeyboardSyn = false;
        public bool IsKeyboardSyn
        {
            get { return isKeyboardSyn; }
            set
            {
                this.isKeyboardSyn = value;
                OnPropertyChanged(nameof(IsKeyboardSyn));
                if (isChangeBack)
                {
                    if (isKeyboardSyn)
                    {
                        UIWindow.Instance.setSetting("isKeyboardSyn", "1");
                    }
                    else
                    {
                        UIWindow.Instance.setSetting("isKeyboardSyn", "0");
                    }

                }
            }
        }
        bool isDeepColor = false;
        /// <summary>
        /// Besides saving "1" or "0", it switches the main window's theme to Dark or Light; the
        /// theme is skipped when ThisWin is null.
        /// </summary>
        public bool IsDeepColor
        {
            get { return isDeepColor; }
            set
            {
                this.isDeepColor = value;
                OnPropertyChanged(nameof(IsDeepColor));
                if (isChangeBack)
                {
                    if (isDeepColor)
                    {
                        UIWindow.Instance.setSetting("isDeepColor", "1");

                        if (PublicVar.ThisWin != null)
                        {
                            PublicVar.ThisWin._themeService.SetTheme(ThemeType.Dark);
                        }
                    }
                    else
                    {
                        UIWindow.Instance.setSetting("isDeepColor", "0");

                        if (PublicVar.ThisWin != null)
                        {
                            PublicVar.ThisWin._themeService.SetTheme(ThemeType.Light);
                        }

                    }

                }
            }
        }
        private int hostsize;
        /// <summary>
        /// Slider step to scale factor: 1 + (value-1)*0.1, rounded to one decimal. For example 1
        /// gives 1.0, 6 gives 1.5 and 11 gives 2.0. The factor is saved before the static and
        /// per-host sizes are recomputed.
        /// </summary>
        public int Hostsize
        {
            get { return hostsize; }
            set
            {
                SetProperty(ref hostsize, value);
                if (isChangeBack)
                {
                    var temp = 1 + (value - 1) * 0.1;
                    temp = Math.Round(temp, 1);
                    UIWindow.Instance.setSetting("hostsize", temp.ToString());

                    HostDevicePage.SetStaticSamllWH();

                    foreach (var item in PublicVar.HostDevicePageDic.Values)
                    {
                        item?.SetHostWH();
                    }
                }
            }
        }
        /// <summary>
        /// Shows a stored value without saving or resizing; it does nothing when the value is
        /// already equal. It leaves isChangeBack true afterwards even if it was false before, which
        /// enables persistence for later sets.
        /// </summary>
        public void SetHostsizeUI(int value)
        {
            if (Hostsize != value)
            {
                isChangeBack = false;
                Hostsize = value;
                isChangeBack = true;
            }
        }
        private int smallsize;
        /// <summary>
        /// Slider step to scale factor: 1 + (value-1)*0.2, rounded to one decimal. For example 1
        /// gives 1.0, 3 gives 1.4 and 6 gives 2.0. The factor is saved under "size" before the
        /// device page recomputes small sizes.
        /// </summary>
        public int Smallsize
        {
            get { return smallsize; }
            set
            {
                SetProperty(ref smallsize, value);
                if (isChangeBack)
                {
                    var temp = 1 + (value - 1) * 0.2;
                    temp = Math.Round(temp, 1);
                    UIWindow.Instance.setSetting("size", temp.ToString());

                    PublicVar.DevicePage?.ViewModel?.SetSmallWH();
                }
            }
        }
        public void SetSmallsizeUI(int value)
        {
            if (Smallsize != value)
            {
                isChangeBack = false;
                Smallsize = value;
                isChangeBack = true;
            }
        }
        /// <summary>
        /// Maps a stored resolution code 0–3 to index 1–4 without persisting. Other codes leave the
        /// index unchanged, and isChangeBack always ends true.
        /// </summary>
        public void SetSmallresolving(int value)
        {
            isChangeBack = false;
            switch (value)
            {
                case 0:
                    Smallresolving_powerIndex = 1;
                    break;
                case 1:
                    Smallresolving_powerIndex = 2;
                    break;
                case 2:
                    Smallresolving_powerIndex = 3;
                    break;
                case 3:
                    Smallresolving_powerIndex = 4;
                    break;
                default:
                    break;
            }
            isChangeBack = true;
        }

        /// <summary>
        /// Maps a stored refresh code 0–5 to (code+1)*5, giving 5 to 30, without persisting. Other
        /// codes leave the index unchanged, and isChangeBack always ends true.
        /// </summary>
        public void SetSmallrefresh(int value)
        {
            isChangeBack = false;
            switch (value)
            {
                case 0:
                    Smallrefresh_rateIndex = 5;
                    break;
                case 1:
                    Smallrefresh_rateIndex = 10;
                    break;
                case 2:
                    Smallrefresh_rateIndex = 15;
                    break;
                case 3:
                    Smallrefresh_rateIndex = 20;
                    break;
                case 4:
                    Smallrefresh_rateIndex = 25;
                    break;
                case 5:
                    Smallrefresh_rateIndex = 30;
                    break;
                default:
                    break;
            }
            isChangeBack = true;
        }
        private int smallresolving_powerIndex;
        public int Smallresolving_powerIndex
        {
            get { return smallresolving_powerIndex; }
            set
            {
                SetProperty(ref smallresolving_powerIndex, value);
                if (isChangeBack)
                {
                    // Inverse of SetSmallresolving: index 1–4 is saved as "0"–"3". Any other index
                    // is not saved.
                    switch (smallresolving_powerIndex)
                    {
                        case 1:
                            UIWindow.Instance.setSetting("resolving_power", "0");
                            break;
                        case 2:
                            UIWindow.Instance.setSetting("resolving_power", "1");
                            break;
                        case 3:
                            UIWindow.Instance.setSetting("resolving_power", "2");
                            break;
                        case 4:
                            UIWindow.Instance.setSetting("resolving_power", "3");
                            break;
                        default:
                            break;
                    }
                }
            }

        }
        private int smallrefresh_rateIndex;
        public int Smallrefresh_rateIndex
        {
            get { return smallrefresh_rateIndex; }
            set
            {
                SetProperty(ref smallrefresh_rateIndex, value);
                if (isChangeBack)
                {
                    // Inverse of SetSmallrefresh: index 5–30 is saved as index/5-1, so 15 becomes
                    // "2". Values that are not among the six listed are not saved.
                    switch (smallrefresh_rateIndex)
                    {
                        case 5:
                            UIWindow.Instance.setSetting("refresh_rate", "0");

                            break;
                        case 10:
                            UIWindow.Instance.setSetting("refresh_rate", "1");

                            break;
                        case 15:
                            UIWindow.Instance.setSetting("refresh_rate", "2");

                            break;
                        case 20:
                            UIWindow.Instance.setSetting("refresh_rate", "3");

                            break;
                        case 25:
                            UIWindow.Instance.setSetting("refresh_rate", "4");

                            break;
                        case 30:
                            UIWindow.Instance.setSetting("refresh_rate", "5");

                            break;
                        default:
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Gate for every persisting setter. It starts false, so nothing is saved or propagated
        /// until some code sets it true, for example any Set* method above.
        /// </summary>
        public bool isChangeBack = false;

        /// <summary>
        /// Last successfully parsed ads response; null until RequestBanner first succeeds.
        /// </summary>
        public Ads currentAds;

        /// <summary>
        /// InitGroup appends to this list without clearing it, so calling InitGroup twice
        /// duplicates the user groups here.
        /// </summary>
        public List<GroupItem> MenuGroupList = new List<GroupItem>();
        /// <summary>
        /// Builds two lists. GroupList holds only the "all devices" entry (Id 0). GroupList2 holds
        /// the "ungrouped" entry (Id -1) followed by the given groups ordered by index. Both
        /// collections are replaced rather than edited, so bindings receive new instances. A null
        /// models argument throws at the OrderBy call.
        /// </summary>
        public void InitGroup(List<DeviceGroup> models)
        {
            List<GroupItem> firstList = new List<GroupItem>() {
                new GroupItem
                {
                    Name = MultiLanguageForXAML.LanService.Get("group.name.allDevices"),
                    Id = 0,
                    Index = 0
                },
            };
            GroupList = new ObservableCollection<GroupItem>(firstList);

            GroupItem defaultGroup = new GroupItem()
            {
                Id = -1,
                Name = LanService.Get("group.name.ungroupedDevices"),
                Index = 1
            };
            List<GroupItem> tempgroupList = new List<GroupItem>() {
                defaultGroup
             };
            // OrderBy is stable, so groups with equal index keep their incoming order.
            models = models.OrderBy((x) => x.index).ToList();
            
            foreach (var item in models)
            {
                GroupItem group = new GroupItem()
                {
                    Id = item.id,
                    Name = item.groupName,
                    Index = item.index
                };
                tempgroupList.Add(group);
                MenuGroupList.Add(group);
            }
            this.GroupList2 = new ObservableCollection<GroupItem>(tempgroupList);

        }
    }
}
