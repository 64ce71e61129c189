/*
 * Holds the broadcast-input dialog's title, the text to send and the two button captions, which
 * are read from the language service at construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ValdeTec.ViewModels
{
    /// <summary>
    /// 群输入弹窗：把输入的文字发送到选中的设备。
    /// </summary>
    public partial class BathInputWindowViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _windowTitle;

        [ObservableProperty]
        private string _inputText = "";

        [ObservableProperty]
        private string _confirm;

        [ObservableProperty]
        private string _cancel;

        public BathInputWindowViewModel()
        {
            InitLang();
        }

        /// <summary>
        /// Can be called again after the language changes; a null or empty lookup falls back to the
        /// English captions Send and Cancel.
        /// </summary>
        public void InitLang()
        {
            Confirm = MultiLanguageForXAML.LanService.Get("global.confirm");
            Cancel = MultiLanguageForXAML.LanService.Get("global.cancel");
            if (string.IsNullOrEmpty(Confirm))
            {
                Confirm = "Send";
            }
            if (string.IsNullOrEmpty(Cancel))
            {
                Cancel = "Cancel";
            }
        }
    }
}
