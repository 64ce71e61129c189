/*
 * Backs a device-sharing window by exposing the selected devices, the share duration and the
 * account-target options as bindable properties. The constructor fills the device list through
 * Init and reads the user's email. It then starts a background request for online targets. That
 * request writes its result on the UI thread into PublicVar.DeviceShareWindow.ViewModel rather
 * than into this instance directly. ReInit empties the selection again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValdeTec.Controls;
using ValdeTec.Models;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using MultiLanguageForXAML;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

namespace ValdeTec.ViewModels;

public partial class DeviceShareWindowViewModel : ObservableObject
{
    [ObservableProperty]
    private string _windowTitle;
    [ObservableProperty]
    private string _selectCount;
    [ObservableProperty]
    private string _myEmail;
    [ObservableProperty]
    private ObservableCollection<NumberItem> _fileItem;
    [ObservableProperty]
    private ObservableCollection<MineData> _mineDatas;

    //Day
    [ObservableProperty]
    private int _days;

    //Hour
    [ObservableProperty]
    private int _hours;

    //Minute
    [ObservableProperty]
    private int _minute;

    [ObservableProperty]
    private bool _isVerify;

    private bool _isMyAccount;
    /// <summary>
    /// The setter recomputes IsCanAction before storing the value. With true, it enables action
    /// only if some MineDatas entry has IsCheckMy. With false, it follows IsVerify. Later changes
    /// to MineDatas or IsVerify do not update IsCanAction until this setter runs again.
    /// </summary>
    public bool IsMyAccount
    {
        get => _isMyAccount;
        set
        {
            // Resetting first means a null MineDatas or no checked entry leaves action disabled.
            IsCanAction = false;

            if (value)
            {
                if (MineDatas != null)
                {
                    foreach (MineData minedata in MineDatas)
                    {
                        if (minedata.IsCheckMy)
                        {
                            IsCanAction = true;

                            break;
                        }
                    }
                }
            }
            else
            {
                if (IsVerify)
                {
                    IsCanAction = true;
                }
            }

            SetProperty(ref _isMyAccount, value);
        }
    }

    [ObservableProperty]
    private bool _isMyAccountOnLine;

    [ObservableProperty]
    private bool _isCanAction;

    [ObservableProperty]
    private bool _isIng;

    [ObservableProperty]
    private string _ip;

    [ObservableProperty]
    private string _city;

    [ObservableProperty]
    private string _country;

    [ObservableProperty]
    private string _region;

    public DeviceShareWindowViewModel()
    {
        // Default share duration is 0 days, 0 hours and 10 minutes.
        Days = 0;
        Hours = 0;
        Minute = 10;

        // 初始化
        Init();

        MyEmail = UILogin.Instance.getMyEmail();

        // Runs without being awaited. Any exception from the request or parsing is caught and
        // ignored, which leaves MineDatas unchanged.
        Task.Run(async () =>
        {
            try
            {
                UIResponse response = await UIShare.Instance.findTarIsOnlineList();
                if (response.Code == UIResponseCode.Success)
                {
                    List<MineData> mimeData = JsonHelper.ToObject<List<MineData>>(response.Data);
                    // A null parse result becomes an empty list, so the Count check below sets
                    // IsMyAccountOnLine to false.
                    if (mimeData == null)
                    {
                        mimeData = new List<MineData>();
                    }

                    PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
                    {
                        // The window may be gone by the time the request finishes, so the update
                        // is skipped when it is null.
                        if (PublicVar.DeviceShareWindow != null)
                        {
                            if (mimeData.Count > 0)
                            {
                                PublicVar.DeviceShareWindow.ViewModel.IsMyAccountOnLine = true;
                            }
                            else
                            {
                                PublicVar.DeviceShareWindow.ViewModel.IsMyAccountOnLine = false;
                            }

                            PublicVar.DeviceShareWindow.ViewModel.MineDatas = new ObservableCollection<MineData>(mimeData);
                        }
                    }
                    );
                }
            }
            catch (Exception)
            {
            }
        }
        );

    }

    public void Init()
    {
        List<NumberItem> Data = new List<NumberItem>();

        // 获取选中设备
        foreach (DeviceItem each in PublicVar.DevicePage.ViewModel.DeviceList)
        {
            // Only selected devices that are neither shared nor received by share are listed, each
            // keyed by DeviceId with MarkNo as its number.
            if (each.IsSelected && !each.IsBeShare && !each.IsShare)
            {
                Data.Add(new NumberItem() { DeviceId = each.DeviceId, Number = each.MarkNo });
            }
        }

        FileItem = new ObservableCollection<NumberItem>(Data);
        // With three matching devices, "{count}" in the localized text becomes "3".
        SelectCount = LanService.Get("group.selectedCount").Replace("{count}", Data.Count.ToString());
    }

    public void ReInit()
    {
        // Clears the list without reading the device page again.
        FileItem = new ObservableCollection<NumberItem>();
        SelectCount = LanService.Get("group.selectedCount").Replace("{count}", "0");
    }
}
