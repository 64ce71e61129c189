/*
 * Manages a list of saved Speechcraft text entries. Each row can be sent as text to the current
 * input device, edited, deleted, or given a keyboard hotkey typed into its own text box. Hotkey
 * capture runs across three handlers: PreviewKeyDown records the modifiers and key and swallows
 * ordinary keys, PreviewKeyUp builds a label such as "Ctrl + F", validates it and stores it, and
 * TextChanged clears the hotkey when the box is emptied. The static SpeechcraftDic maps each
 * assigned label to its entry's text and is updated on assign, clear and delete. The window
 * registers itself with PublicVar on construction and unregisters when closing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValdeTec.ViewModels;
using ValdeTec.Sqllite.Entities;
using ValdeTec.UIHandle;
using Newtonsoft.Json;
using Wpf.Ui.Controls;
using Wpf.Ui.Controls.Interfaces;
using Button = System.Windows.Controls.Button;
using TextBox = System.Windows.Controls.TextBox;
using TextBlock = System.Windows.Controls.TextBlock;

namespace ValdeTec.Views.Windows;

/// <summary>
/// SpeechcraftWindow.xaml 的交互逻辑
/// </summary>
public partial class SpeechcraftWindow : UiWindow
{
    /// <summary>
    /// Dialog host read back from the shared dialog service after RootDialog is registered in the
    /// constructor; the delete confirmation is shown through it.
    /// </summary>
    public readonly IDialogControl _dialogControl;
    /// <summary>
    /// Static and shared across instances: maps a hotkey label (for example "Ctrl + F") to the text
    /// of the entry that owns it. Assignment is refused when the label is already a key here, so a
    /// label belongs to at most one entry.
    /// </summary>
    public static ConcurrentDictionary<string, string> SpeechcraftDic = new ConcurrentDictionary<string, string>();

    /// <summary>
    /// The title falls back to "Speechcraft" when the localized string is empty. DataContext is
    /// this window, so bindings reach the view model through the ViewModel property.
    /// </summary>
    public SpeechcraftWindow(SpeechcraftViewModel _ViewModel)
    {
        var title = MultiLanguageForXAML.LanService.Get("system.speechcraft.title");
        if (string.IsNullOrEmpty(title))
        {
            title = "Speechcraft";
        }
        _ViewModel.WindowTitle = title;
        ViewModel = _ViewModel;
        DataContext = this;
        InitializeComponent();
        Title = title;
        
        // RootDialog must already exist, so this runs after InitializeComponent; the shared
        // service is pointed at this window's dialog before its control is read back.
        PublicVar.ThisWin._dialogService.SetDialogControl(RootDialog);
        _dialogControl = PublicVar.ThisWin._dialogService.GetDialogControl();

        Closing += OnWindowClosing;
        PublicVar.SetSpeechcraftWindow(this);
    }
    /// <summary>
    /// Cancelled on closing, so an awaited delete confirmation ends instead of waiting;
    /// DeleteButton_Click replaces it with a fresh source each time.
    /// </summary>
    public CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
    public SpeechcraftViewModel ViewModel { get; }
    /// <summary>
    /// Optional callback run from OnWindowClosing.
    /// </summary>
    public Action CloseAction;

    /// <summary>
    /// Re-reads the localized title, with the same "Speechcraft" fallback as the constructor, and
    /// applies it to both the view model and the window.
    /// </summary>
    public void InitTitle()
    {
        var title = MultiLanguageForXAML.LanService.Get("system.speechcraft.title");
        if (string.IsNullOrEmpty(title))
        {
            title = "Speechcraft";
        }
        ViewModel.WindowTitle = title;
        this.Title = title;

    }
    /// <summary>
    /// Cancels any pending dialog wait, runs CloseAction, brings the owner forward and clears the
    /// PublicVar reference that the constructor set.
    /// </summary>
    private void OnWindowClosing(object sender, CancelEventArgs e)
    {
        _cancellationTokenSource.Cancel();
        CloseAction?.Invoke();
        
        this.Owner?.Activate();
        PublicVar.SetSpeechcraftWindow(null);
    }


    /// <summary>
    /// Delegates to UISpeechcraft.openDefaultExcel; nothing is awaited here.
    /// </summary>
    private async void Export_Click(object sender, RoutedEventArgs e)
    {
        UISpeechcraft.Instance.openDefaultExcel();
    }

    private async void Import_Click(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Keeps a single AddSpeechcraftWindow. A new one opens modally in add mode (false, empty
    /// keyword and text, id 0) only when none is visible; otherwise the existing one is restored
    /// from minimized and activated.
    /// </summary>
    private void Add_Click(object sender, RoutedEventArgs e)
    {
        if (PublicVar.AddSpeechcraftWindow == null || !PublicVar.AddSpeechcraftWindow.IsVisible)
        {
            var newwin = new AddSpeechcraftWindow(false, "", "", 0);
            newwin.Owner = PublicVar.ThisWin;
            newwin.ShowDialog();
        }
        else
        {
            if (PublicVar.AddSpeechcraftWindow.WindowState == WindowState.Minimized)
                PublicVar.AddSpeechcraftWindow.WindowState = WindowState.Normal;

            PublicVar.AddSpeechcraftWindow.Activate();
        }
    }

    /// <summary>
    /// Opens the "cloudurl" entry of oemDicInfo if it is present, otherwise "url"; when neither key
    /// exists nothing happens.
    /// </summary>
    private void Help_Click(object sender, RoutedEventArgs e)
    {
        string cloudUrl;
        if (MainWindow.oemDicInfo.TryGetValue("cloudurl", out cloudUrl))
        {
            UIWindow.Instance.openBrowserUrl(cloudUrl);
        }
        else if (MainWindow.oemDicInfo.TryGetValue("url", out var url))
        {
            UIWindow.Instance.openBrowserUrl(url);
        }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    /// <summary>
    /// Row delete: the clicked TextBlock's DataContext is the row's Speechcraft entry, and anything
    /// else is ignored.
    /// </summary>
    private async void DeleteButton_Click(object sender, MouseButtonEventArgs e)
    {
        if (sender is TextBlock button)
        {
            var wifiInfo = button.DataContext as Speechcraft;
            if (wifiInfo != null)
            {
                // The message is the localized delete label followed by the keyword, for example
                // "Delete Greeting". When the label is empty, the keyword is not appended.
                string value = MultiLanguageForXAML.LanService.Get("global.delete");
                if (!string.IsNullOrEmpty(value))
                {
                    value = value + " " + wifiInfo.keyword;
                }

                // A new source is created for each confirmation, because closing the window
                // cancels the current one. If the window closes while waiting, WaitAsync throws
                // and the method returns without deleting.
                _cancellationTokenSource = new CancellationTokenSource();
                IDialogControl.ButtonPressed result;
                try
                {
                    result = await _dialogControl
                        .ShowAndWaitAsync(MultiLanguageForXAML.LanService.Get("global.delete"), value)
                        .WaitAsync(_cancellationTokenSource.Token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }

                // Hide the dialog
                _dialogControl.Hide();

                // Left is the confirming button; any other choice leaves the entry alone.
                if (result == IDialogControl.ButtonPressed.Left)
                {

                    await UISpeechcraft.Instance.deleteSpeechcraft(wifiInfo.id);
                    // Only a non-blank hotkey is removed, so the deleted entry's label no longer
                    // maps to text and can be reused.
                    if (!string.IsNullOrWhiteSpace(wifiInfo.hotkey))
                    {
                        SpeechcraftDic.TryRemove(wifiInfo.hotkey, out var temval);
                    }
                    // Reloads the whole list from storage instead of removing the row locally.
                    ViewModel.SpeechcraftInfoList =
                        new ObservableCollection<Speechcraft>(await UISpeechcraft.Instance.getSpeechcraft());
                }
            }
        }

    }

    /// <summary>
    /// Follows the same single-window rule as Add_Click, but opens in edit mode with the row's
    /// keyword, text and id.
    /// </summary>
    private void EditButton_Click(object sender, MouseButtonEventArgs e)
    {
        if (sender is TextBlock button)
        {

            // Get the WifiInfo object associated with the row
            var wifiInfo = button.DataContext as Speechcraft;
            if (wifiInfo != null)
            {
                if (PublicVar.AddSpeechcraftWindow == null || !PublicVar.AddSpeechcraftWindow.IsVisible)
                {
                    var newwin = new AddSpeechcraftWindow(true, wifiInfo.keyword, wifiInfo.text, wifiInfo.id);
                    newwin.Owner = PublicVar.ThisWin;
                    newwin.ShowDialog();
                }
                else
                {
                    if (PublicVar.AddSpeechcraftWindow.WindowState == WindowState.Minimized)
                        PublicVar.AddSpeechcraftWindow.WindowState = WindowState.Normal;

                    PublicVar.AddSpeechcraftWindow.Activate();
                }
            }
        }
    }

    /// <summary>
    /// Sends the row's text to the device returned by GetInputDeviceId, then shows a status message
    /// with {text} replaced by the keyword, not the text.
    /// </summary>
    private void SendButton_Click(object sender, MouseButtonEventArgs e)
    {
        if (sender is TextBlock button)
        {
            // Get the WifiInfo object associated with the row
            var wifiInfo = button.DataContext as Speechcraft;
            if (wifiInfo != null)
            {
                // 发送text

                UIMasterControl.SendText(wifiInfo.text, PublicVar.ThisWin.GetInputDeviceId(), false, false);
                PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.speechcraft.sendsuccess").Replace("{text}", wifiInfo.keyword));
            }
        }
    }

    
    /// <summary>
    /// Key-capture state shared by the preview handlers: the modifiers and key recorded on the
    /// latest PreviewKeyDown or modifier release, plus the row text box and entry last touched.
    /// </summary>
    private Key _currentKey = Key.None;
    private ModifierKeys _currentModifiers = ModifierKeys.None;
    TextBox? currentbutton = null;
    Speechcraft currentSpeechcraft = null;
    


    /// <summary>
    /// Records which row is being edited and the current modifiers and key.
    /// </summary>
    private void HotkeyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (sender is TextBox button)
        {
            currentbutton = button;
            // Get the WifiInfo object associated with the row
            var wifiInfo = button.DataContext as Speechcraft;
            if (wifiInfo != null)
            {
                currentSpeechcraft = wifiInfo;
            }
        }

        // Capture the current modifier key state.
        _currentModifiers = Keyboard.Modifiers;
        _currentKey = e.Key;

        // Prevent default key press behavior.
        if (e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.LeftCtrl
            && e.Key != Key.RightCtrl && e.Key != Key.LeftAlt && e.Key != Key.RightAlt
            && e.Key != Key.Capital && e.Key != Key.NumLock)
        {
            // Every key except Shift, Ctrl, Alt, Caps Lock and Num Lock is marked handled, so
            // typing does not insert characters into the box.
            e.Handled = true;
        }
    }

    /// <summary>
    /// Decides on key release whether the recorded state forms a hotkey. Modifier releases only
    /// update state, Delete or Backspace clears the box, and every other path resets the recorded
    /// state afterwards.
    /// </summary>
    private async void HotkeyTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
    {
        // Check for key release and update the current key.
        if (e.Key == Key.LeftShift || e.Key == Key.RightShift || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.LeftAlt || e.Key == Key.RightAlt)
        {
            // Releasing a modifier overwrites _currentKey with that modifier. So if Ctrl is
            // released before F, F's release no longer matches and nothing is registered.
            _currentModifiers = Keyboard.Modifiers;
            _currentKey = e.Key;
            return;
        }

        // Delete or Backspace empties the box; TextBox_TextChanged then removes the dictionary
        // entry and stores the empty hotkey.
        if (e.Key == Key.Delete || e.Key == Key.Back)
        {
            ((TextBox)sender).Text = "";

            _currentModifiers = ModifierKeys.None;
            _currentKey = Key.None;

            return;
        }

        // Alt path: entered when the last recorded key is an Alt key itself. The label is built
        // from the key name, for example "LeftAlt + F", rather than from the modifier flags.
        if ((_currentKey == Key.LeftAlt || _currentKey == Key.RightAlt) && e.Key != Key.None)
        {
            var combinationKeyEnglishLabel = $"{_currentKey} + {e.Key}";
            Console.WriteLine("Register222222ed Hotkey: " + combinationKeyEnglishLabel);
            if (currentSpeechcraft != null)
            {
                var spk = combinationKeyEnglishLabel.Replace("Control", "Ctrl");
                // Rejected when any entry already holds the label, including this entry's own
                // current hotkey, or when CheckExistHotKey reports a clash with the application's
                // hotkeys or with D1/D2.
                if (SpeechcraftDic.ContainsKey(spk) || !CheckExistHotKey(spk, e.Key) )
                {
                    PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("system.speechcraft.hotkeyErr"));
                }
                else
                {
                    Console.WriteLine("--------------- add  " + spk + " " + currentSpeechcraft.text);
                    // The entry's previous label is freed before the new one is mapped to its
                    // text.
                    if (!string.IsNullOrEmpty(currentSpeechcraft.hotkey))
                    {
                        SpeechcraftDic.TryRemove(currentSpeechcraft.hotkey, out var temval);
                    }
                    SpeechcraftDic.AddOrUpdate(spk,
                        key => currentSpeechcraft.text, // 如果键不存在，则添加新值
                        (key, oldValue) => currentSpeechcraft.text);

                    currentSpeechcraft.hotkey = spk;

                    // Wrapping the same items in a new collection gives the bindings a new list
                    // carrying the updated hotkey; the change is then written to storage.
                    ViewModel.SpeechcraftInfoList = new ObservableCollection<Speechcraft>(ViewModel.SpeechcraftInfoList);
                    await UISpeechcraft.Instance.updateSpeechcraft(currentSpeechcraft.id, currentSpeechcraft.text,
                                    currentSpeechcraft.keyword, currentSpeechcraft.color, currentSpeechcraft.SpeechcraftGroupId, currentSpeechcraft.sort, spk);

                }
            }
            _currentModifiers = ModifierKeys.None;
            _currentKey = Key.None;
        }
        else
        {
            // Modifier path: see IsCombinationKey for which presses qualify.
            if (IsCombinationKey(_currentModifiers, _currentKey, e.Key))
            {
                // The flags enum's text gives labels such as "Control + F" or "Control, Shift +
                // F", which the Replace turns into "Ctrl + F" and "Ctrl, Shift + F".
                var combinationKeyEnglishLabel = $"{_currentModifiers} + {e.Key}";
                Console.WriteLine("Registered Hotkey: " + combinationKeyEnglishLabel);
                if (currentSpeechcraft != null)
                {
                    var spk = combinationKeyEnglishLabel.Replace("Control", "Ctrl");
                    if (SpeechcraftDic.ContainsKey(spk) || !CheckExistHotKey(spk, e.Key))
                    {
                        PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("system.speechcraft.hotkeyErr"));
                    }
                    else
                    {
                        Console.WriteLine("--------------- add222  " + spk + " " + currentSpeechcraft.text);
                        if (!string.IsNullOrEmpty(currentSpeechcraft.hotkey))
                        {
                            SpeechcraftDic.TryRemove(currentSpeechcraft.hotkey, out var temval);
                        }
                        SpeechcraftDic.AddOrUpdate(spk,
                            key => currentSpeechcraft.text, // 如果键不存在，则添加新值
                            (key, oldValue) => currentSpeechcraft.text);

                        currentSpeechcraft.hotkey = spk;
                        ViewModel.SpeechcraftInfoList = new ObservableCollection<Speechcraft>(ViewModel.SpeechcraftInfoList);
                        await UISpeechcraft.Instance.updateSpeechcraft(currentSpeechcraft.id, currentSpeechcraft.text,
                                        currentSpeechcraft.keyword, currentSpeechcraft.color, currentSpeechcraft.SpeechcraftGroupId, currentSpeechcraft.sort, spk);
                    }
                }
                _currentModifiers = ModifierKeys.None;
                _currentKey = Key.None;
            }
            else
            {
                // A release that forms no combination only clears the recorded state.
                _currentModifiers = ModifierKeys.None;
                _currentKey = Key.None;
            }
        }
    }

    /// <summary>
    /// When a row's hotkey box becomes blank, whether through Delete/Backspace or otherwise, its
    /// label is removed from SpeechcraftDic and an empty hotkey is stored with the extra true flag.
    /// </summary>
    private async void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is TextBox button)
        {
            currentbutton = button;
            // Get the WifiInfo object associated with the row
            var wifiInfo = button.DataContext as Speechcraft;

            if (wifiInfo != null)
            {
                currentSpeechcraft = wifiInfo;
                if (string.IsNullOrWhiteSpace(button.Text))
                {
                    Console.WriteLine("000000000000      " + currentSpeechcraft.hotkey);
                    if (currentSpeechcraft != null)
                    {
                        var spk = "";
                        SpeechcraftDic.TryRemove(currentSpeechcraft.hotkey, out var temval);
                        currentSpeechcraft.hotkey = "";
                        await UISpeechcraft.Instance.updateSpeechcraft(currentSpeechcraft.id, currentSpeechcraft.text,
                            currentSpeechcraft.keyword, currentSpeechcraft.color, currentSpeechcraft.SpeechcraftGroupId, currentSpeechcraft.sort, spk, true);
                    }

                }

            }
        }
    }

     /// <summary>
     /// Returns true when the label is free to use and false when it clashes. Keys D1 and D2 are
     /// always refused, and the label is compared with five named application hotkeys.
     /// </summary>
     public static bool CheckExistHotKey(string hokey, System.Windows.Input.Key key)
     {
         if (key == Key.D1 || key == Key.D2)
         {
             return false;
         }

         // MyHotKey2 is a JSON object mapping action names to hotkey labels, and it is read again
         // on every call.
         var hotKeyDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(PublicVar.Setting.MyHotKey2);

         string selectAllLabel;
         // The comparison ignores spaces and case, so "Ctrl + A" matches a stored "ctrl+a".
         if (hotKeyDic.TryGetValue("selectAllDevices", out selectAllLabel) && hokey.Replace(" ", "").Equals(selectAllLabel.Replace(" ", ""), StringComparison.OrdinalIgnoreCase))
         {
             return false;
         }

         string deselectAllLabel;
         if (hotKeyDic.TryGetValue("deselectAll", out deselectAllLabel) && hokey.Replace(" ", "").Equals(deselectAllLabel.Replace(" ", ""), StringComparison.OrdinalIgnoreCase))
         {
             return false;
         }

         string syncOperationLabel;
         if (hotKeyDic.TryGetValue("syncOperation", out syncOperationLabel) && hokey.Replace(" ", "").Equals(syncOperationLabel.Replace(" ", ""), StringComparison.OrdinalIgnoreCase))
         {
             return false;
         }

         string upHostLabel;
         if (hotKeyDic.TryGetValue("UpHostDevice", out upHostLabel) && hokey.Replace(" ", "").Equals(upHostLabel.Replace(" ", ""), StringComparison.OrdinalIgnoreCase))
         {
             return false;
         }

         string nextHostLabel;
         if (hotKeyDic.TryGetValue("NextHostDevice", out nextHostLabel) && hokey.Replace(" ", "").Equals(nextHostLabel.Replace(" ", ""), StringComparison.OrdinalIgnoreCase))
         {
             return false;
         }

         return true;
     }


    private bool IsCombinationKey(ModifierKeys modifiers, Key key, Key releasedKey)
    {
        // All three modifiers held together never count as a combination.
        if (modifiers == (ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift))
        {
            return false;
        }
        // Needs at least one modifier and a recorded key that is the one now released and is not
        // Key.System. For example, Ctrl down, F down, F up gives Control, F, F and returns true.
        return modifiers != ModifierKeys.None && key != Key.None && key == releasedKey && (_currentKey != Key.System);
    }

}
