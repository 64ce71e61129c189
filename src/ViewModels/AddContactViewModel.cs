/*
 * Holds the import-contacts dialog's inputs as observable properties: each [ObservableProperty]
 * field gets a generated public property (for example _count becomes Count) that raises change
 * notifications for bindings, and the class has no logic of its own.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ValdeTec.ViewModels
{
    /// <summary>
    /// 导入通讯录弹窗：随机生成(数量、号码长度、号码前缀)或从文件导入(IsLocal=false)。
    /// </summary>
    public partial class AddContactViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _windowTitle;

        [ObservableProperty]
        private int _count;

        /// <summary>
        /// The generated property keeps this spelling, NumberLenght, so bindings must use that
        /// name.
        /// </summary>
        [ObservableProperty]
        private int _numberLenght;

        /// <summary>
        /// 号码前缀
        /// </summary>
        [ObservableProperty]
        private string _numberPix;

        /// <summary>
        /// 预览号码(前缀之后的随机部分)
        /// </summary>
        [ObservableProperty]
        private string _defaultNumber;

        /// <summary>
        /// true 随机生成，false 从文件导入
        /// </summary>
        [ObservableProperty]
        private bool _isLocal;

        [ObservableProperty]
        private string _fileDicText;

        [ObservableProperty]
        private int _fileDicTextCount;
    }
}
