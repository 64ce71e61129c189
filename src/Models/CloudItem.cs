/*
 * Holds one cloud entry for a bindable list; only IsCheck, CloudBrandsideName and ExpData notify
 * the view when changed.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ValdeTec.Models;

//CloudItem.cs
public class CloudItem : ObservableObject
{
    private bool isCheck;
    public int id { get; set; }

    public bool IsCheck
    {
        get { return isCheck; }
        // Unlike SetProperty, this raises the notification on every set, even when the value is
        // unchanged.
        set { isCheck = value; OnPropertyChanged("IsCheck"); }
    }

    private string _cloudBrandsideName;
    public string CloudBrandsideName
    {
        get { return _cloudBrandsideName; }
        set { SetProperty(ref _cloudBrandsideName, value); }
    }

    private string _expData;
    public string ExpData
    {
        get { return _expData; }
        set { SetProperty(ref _expData, value); }
    }

    public bool isNull { get; set; }

    public string address { get; set; }
    public string remark { get; set; }

}
