/*
 * Shows a window that either creates a new phrase record or edits an existing one, with the
 * keyword in tbaddress and the phrase text in tbremark. The constructor picks a localized title by
 * mode and registers the window through PublicVar.SetAddSpeechcraftWindow; the Closing handler
 * clears that registration. On save both fields must be non-empty. Editing calls updateSpeechcraft
 * and refreshes the record's entry in SpeechcraftWindow.SpeechcraftDic. Adding first looks for a
 * free "Ctrl + D<n>" hotkey, stores the text under it, then calls createSpeechcraft. On success
 * either path reloads the list in the SpeechcraftWindow view model from getSpeechcraft, shows a
 * success message and closes.
 */
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;
using MultiLanguageForXAML;
using ValdeTec.Sqllite.Entities;
using ValdeTec.UIHandle;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Collections.Concurrent;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// Interaction logic for AddSpeechcraftWindow.xaml
    /// </summary>
    public partial class AddSpeechcraftWindow : Wpf.Ui.Controls.UiWindow
    {
        /// <summary>
        /// Both fields are set once by the constructor, and id is only read in edit mode.
        /// </summary>
        bool isEdit = false;
        int id = 0;
        public AddSpeechcraftWindow(bool _isEdit,string oldAddress="", string oldRemark="",int _id=0)
        {
            isEdit = _isEdit;
            id = _id;
            string str;
            if (isEdit)
            {
                str = MultiLanguageForXAML.LanService.Get("system.speechcraft.edit");
            }
            else
            {
                str = MultiLanguageForXAML.LanService.Get("system.speechcraft.add");
            }
            // This fallback is used when the localized lookup yields null or an empty string, so
            // the title is never blank.
            if (string.IsNullOrEmpty(str))
            {
                str = "Speechcraft";
            }
            InitializeComponent();
            // The window is its own DataContext, so XAML bindings resolve against members such as
            // WindowTitle.
            DataContext = this;
            this.Title = str;
            this.WindowTitle = str;

            // The registration is cleared on closing, so PublicVar does not keep pointing at a
            // closed window.
            this.Closing += (sender, e) =>
            {
                this.Owner?.Activate();
                PublicVar.SetAddSpeechcraftWindow(null);
            };
            PublicVar.SetAddSpeechcraftWindow(this);
            this.tbaddress.PlaceholderText = MultiLanguageForXAML.LanService.Get("system.speechcraft.keywordple");
            this.tbremark.PlaceholderText = MultiLanguageForXAML.LanService.Get("system.speechcraft.textple");
            // The old keyword and text are only prefilled when editing, so in add mode their
            // default values are ignored.
            if (isEdit)
            {
                this.tbaddress.Text = oldAddress;
                this.tbremark.Text = oldRemark;
            }
        }
        public string WindowTitle
        {
            get; set;
        }
         
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
         
        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The keyword is checked before the text and each check returns at once, so only the
            // first failing message is shown. Both error labels are collapsed only after a
            // successful save.
            if (string.IsNullOrEmpty(this.tbaddress.Text))
            {
                this.errNameFail.Visibility = Visibility.Visible;
                this.errNameFail.Text = MultiLanguageForXAML.LanService.Get("system.speechcraft.keywordple");
                return;
            }
            if (string.IsNullOrEmpty(this.tbremark.Text))
            {
                this.errNameValue.Visibility = Visibility.Visible;
                this.errNameValue.Text = MultiLanguageForXAML.LanService.Get("system.speechcraft.textple");
                return;
            }

            UIResponse result;
            if (isEdit)
            {
                result = await UISpeechcraft.Instance.updateSpeechcraft(
                    id: this.id,
                    text: this.tbremark.Text,
                    keyword: this.tbaddress.Text,
                    color: ""
                    );
                if (result.Code != UIResponseCode.Success)
                {
                    PublicVar.ShowMeg(result.Message);
                    return;
                }
                else
                {
                    // The whole list is replaced by a fresh collection built from getSpeechcraft,
                    // not patched in place.
                    PublicVar.SpeechcraftWindow.ViewModel.SpeechcraftInfoList = new ObservableCollection<Speechcraft>(await UISpeechcraft.Instance.getSpeechcraft());
                    // The phrase's hotkey sends the new text.
                    var edited = PublicVar.SpeechcraftWindow.ViewModel.SpeechcraftInfoList.FirstOrDefault(x => x.id == this.id);
                    // If the edited record is not found or has no hotkey, the dictionary is left
                    // unchanged.
                    if (!string.IsNullOrEmpty(edited?.hotkey))
                    {
                        SpeechcraftWindow.SpeechcraftDic[edited.hotkey] = edited.text;
                    }
                }
            }
            else
            {
                // If no free hotkey is found this stays empty, and the empty value is passed to
                // createSpeechcraft.
                string hotkey = "";
                //查找可用的快捷键
                for (int i = 3; i < 10; i++)
                {
                    var hotkeyItem = "Ctrl + D" + i;
                    if (!SpeechcraftWindow.SpeechcraftDic.ContainsKey(hotkeyItem))
                    {
                        if (SpeechcraftWindow.CheckExistHotKey(hotkeyItem, Key.Tab))
                        {
                            hotkey = hotkeyItem;
                            break;
                        }
                    }
                }

                if (string.IsNullOrWhiteSpace(hotkey))
                {
                    // With the bound i < 1, this fallback loop only tries "Ctrl + D0".
                    for (int i = 0; i < 1; i++)
                    {
                        var hotkeyItem = "Ctrl + D" + i;
                        if (!SpeechcraftWindow.SpeechcraftDic.ContainsKey(hotkeyItem))
                        {
                            if (SpeechcraftWindow.CheckExistHotKey(hotkeyItem, Key.Tab))
                            {
                                hotkey = hotkeyItem;
                                break;
                            }
                        }
                    }
                }
                //开始添加到话术字典中
                if (!string.IsNullOrWhiteSpace(hotkey))
                {
                    // The text is stored under the hotkey before the record is created. Both the
                    // add and the update delegate return the current tbremark text, so an existing
                    // key is simply overwritten.
                    SpeechcraftWindow.SpeechcraftDic.AddOrUpdate(
                         hotkey,
                        value => this.tbremark.Text,
                        // 更新值
                        (key, oldValue) => this.tbremark.Text
                    );
                }

                result = await UISpeechcraft.Instance.createSpeechcraft(text: this.tbremark.Text, keyword: this.tbaddress.Text, color: "",hotkey: hotkey);
                if (result.Code != UIResponseCode.Success)
                {
                    PublicVar.ShowMeg(result.Message);
                    return;
                }
                else
                {
                    PublicVar.SpeechcraftWindow.ViewModel.SpeechcraftInfoList = new ObservableCollection<Speechcraft>(await UISpeechcraft.Instance.getSpeechcraft());
                }
            }
            
        
            // These labels may still be visible from an earlier failed attempt.
            this.errNameFail.Visibility = Visibility.Collapsed;
            this.errNameValue.Visibility = Visibility.Collapsed;
            PublicVar.ShouTitle(LanService.Get("adbDialog.save.success"));
            this.Close();
        }
    }
}
