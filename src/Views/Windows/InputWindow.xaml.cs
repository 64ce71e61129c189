/*
 * Asks for one line of text with a configurable title, prompt, placeholder, length limit and
 * starting text. The constructor registers the window in PublicVar and, once loaded, focuses the
 * box and selects its text. Confirm raises ConfirmClicked with the trimmed text and leaves closing
 * to the subscriber. Any close without a prior confirm raises CancelClicked, and the isConfirmed
 * flag tells the two cases apart. SetDialog is an optional extra step that points the shared
 * dialog service at this window, so a question can be shown over it.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Wpf.Ui.Controls;
using Wpf.Ui.Controls.Interfaces;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// 单行文字输入框(新建/重命名分组、修改设备名、录制命名)。确认时触发 ConfirmClicked(文字)，由调用方关闭
    /// 窗口；取消或未确认就关闭时触发 CancelClicked。
    /// </summary>
    public partial class InputWindow : UiWindow
    {
        public event Action<string> ConfirmClicked;
        public event Action CancelClicked;

        /// <summary>
        /// Null until SetDialog is called.
        /// </summary>
        public IDialogControl _dialogControl;
        /// <summary>
        /// Cancelled on closing, so any wait tied to this token ends when the window goes away.
        /// </summary>
        public CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Set only when a confirm is accepted; closing reads it to decide whether CancelClicked
        /// fires.
        /// </summary>
        private bool isConfirmed = false;

        /// <param name="title">窗口标题</param>
        /// <param name="text">输入框上方的提示</param>
        /// <param name="placeholder">输入框占位文字</param>
        /// <param name="maxLength">最大长度</param>
        /// <param name="defaultText">输入框初始文字</param>
        public InputWindow(string title, string text, string placeholder, int maxLength, double width, double height, string defaultText)
        {
            InitializeComponent();
            Title = title;
            titleBar.Title = title;
            Width = width;
            Height = height;
            textTb.Text = text;
            // With no prompt text the prompt line is collapsed rather than left blank.
            textTb.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
            inputTb.PlaceholderText = placeholder;
            inputTb.MaxLength = maxLength;
            inputTb.Text = defaultText ?? "";
            // FirstText uses the English label when the translation is empty.
            confirmButton.Content = FirstText(MultiLanguageForXAML.LanService.Get("global.confirm"), "OK");
            cancelButton.Content = FirstText(MultiLanguageForXAML.LanService.Get("global.cancel"), "Cancel");
            PublicVar.SetInputWindow(this);
            Loaded += (sender, e) =>
            {
                inputTb.Focus();
                // Selecting the starting text lets the first keystroke replace it.
                inputTb.SelectAll();
            };
            Closing += OnWindowClosing;
        }

        internal static string FirstText(string text, string fallback)
        {
            return string.IsNullOrEmpty(text) ? fallback : text;
        }

        /// <summary>
        /// Points the shared dialog service at this window, for a confirmation shown over it.
        /// </summary>
        public void SetDialog()
        {
            // The service holds one dialog control at a time, so after this call its dialogs
            // appear over this window.
            PublicVar.ThisWin._dialogService.SetDialogControl(RootDialog);
            _dialogControl = PublicVar.ThisWin._dialogService.GetDialogControl();
            _dialogControl.ButtonLeftName = PublicVar.ThisWin.ViewModel.Confirm;
            _dialogControl.ButtonRightName = PublicVar.ThisWin.ViewModel.Cancel;
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // An empty name is not taken: the window stays open for a name or Cancel. While a
            // question is shown over the window, Enter does not confirm again.
            if (string.IsNullOrEmpty(inputTb.Text.Trim()) || RootDialog.Visibility == Visibility.Visible)
            {
                return;
            }
            // Set before the event fires so that, if the subscriber closes the window, closing
            // sees a confirm and does not raise CancelClicked.
            isConfirmed = true;
            // The trimmed text is passed on, e.g. "  Team A " arrives as "Team A".
            ConfirmClicked?.Invoke(inputTb.Text.Trim());
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void InputTb_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter goes through the same empty-text and open-dialog checks as the button.
                Confirm_Click(sender, e);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            _cancellationTokenSource.Cancel();
            if (!isConfirmed)
            {
                CancelClicked?.Invoke();
            }
            // Cleared only if PublicVar still points at this window, so a newer InputWindow
            // registered since stays registered.
            if (PublicVar.InputWindow == this)
            {
                PublicVar.SetInputWindow(null);
            }
            Owner?.Activate();
        }
    }
}
