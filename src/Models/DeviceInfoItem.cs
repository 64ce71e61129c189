/*
 * Holds display data for one device entry; only IsHide raises change notifications, so the view
 * does not refresh when other properties change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValdeTec.Models;

public class DeviceInfoItem : ObservableObject
{
    private bool _isHide;
    public int Id { get; set; }
    public string Serial { get; set; }
    public int MarkNo { get; set; }
    public string MarkName { get; set; }
    public string Version { get; set; }
    public string Rate { get; set; }
    public string State { get; set; }
    public string Desc { get; set; }
    public string Color { get; set; }
    public bool IsColor { get; set; }
    public bool IsAllow { get; set; }

    public int ADBServicePort { get; set; }

    public bool IsHide
    {
        get { return _isHide; }
        set { SetProperty(ref _isHide, value); }
    }


}
