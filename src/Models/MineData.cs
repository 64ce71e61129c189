/*
 * Observable record with two plain string fields and one check flag whose setter also updates the
 * device share window.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValdeTec.Controls;
using ValdeTec.Views.Windows;

namespace ValdeTec.Models
{
    public class MineData : ObservableObject
    {
        public string hostname { get; set; }
        public string isHome { get; set; }
        private bool _isCheckMy;

        public bool IsCheckMy
        {
            get { return _isCheckMy; }
            set
            {
                // Setting true enables IsCanAction on an existing share window by way of the UI
                // thread. The null check is repeated inside the delegate because the window may
                // close before it runs. Setting false leaves IsCanAction untouched, and this step
                // runs before SetProperty even when the value is unchanged.
                if (value)
                {
                    //判断共享窗口是否打开
                    if (PublicVar.DeviceShareWindow != null)
                    {
                        PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
                        {
                            if (PublicVar.DeviceShareWindow != null)
                            {
                                PublicVar.DeviceShareWindow.ViewModel.IsCanAction = true;
                            }
                        });

                    }
                }


                SetProperty(ref _isCheckMy, value);

            }
        }
    }
}
