/*
 * A dialog for adding or editing a named saved ADB command. On save it validates the name and
 * command text, and when adding it also rejects a duplicate name or a full list. It then rewrites
 * the "adbInfo" setting and mirrors the change into the open ADB window's AdbInfoItems, so
 * PublicVar.ADBWindow must be set while saving.
 */
using ValdeTec.Models;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Wpf.Ui.Appearance;
using ValdeTec.Helpers;
using MultiLanguageForXAML;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// AddADBWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddADBWindow : Wpf.Ui.Controls.UiWindow
    {
        /// <summary>
        /// Selects the title, whether fields are prefilled, whether the uniqueness and limit checks
        /// run, and whether saving updates by id or appends.
        /// </summary>
        private bool isEdit;
        /// <summary>
        /// Identifies the stored item being edited; it stays 0 when adding.
        /// </summary>
        private long id;

        public string WindowTitle { get; set; }
        public AddADBWindow(bool _isEdit, string oldName = "", string oldValue = "", long _id = 0)
        {
            isEdit = _isEdit;
            id = _id;
            var title = "";
            if (isEdit)
            {
                title= MultiLanguageForXAML.LanService.Get("adbDialog.edit");
            }
            else
            {
                title = MultiLanguageForXAML.LanService.Get("adbDialog.add");
            }
            // An empty localized lookup falls back to "AddADB".
            if (string.IsNullOrEmpty(title))
            {
                title = "AddADB";
            }
            InitializeComponent();
            DataContext = this;
            this.Title = title;
            WindowTitle = title;

            this.Closing += (sender, e) =>
            {
                Owner?.Activate();
            };

            // Registering here lets ADBWindow's Add_Click find this dialog and reactivate it
            // instead of opening a second one.
            PublicVar.SetAddADBWindow(this);
            tbname.PlaceholderText = MultiLanguageForXAML.LanService.Get("adbDialog.edit.name.placeholder");
            tbvalue.PlaceholderText = MultiLanguageForXAML.LanService.Get("adbDialog.edit.command.placeholder");
            // Prefilled only when editing; a new command starts empty, showing the placeholders.
            if (isEdit)
            {
                tbname.Text = oldName;
                tbvalue.Text = oldValue;
            }
        }
        private void Tutorial_Click(object sender, MouseButtonEventArgs e)
        {
            if (PublicVar.IsLocalByCurrentCulture())
            {
                UIWindow.Instance.openBrowserUrl("https://cn.bing.com/search?q=adb+shell+%E6%95%99%E7%A8%8B&qs=n&form=QBRE&sp=-1&lq=0&pq=adb+shell+jiao&sc=10-14&sk=&cvid=C8C515C04E8549AB8E0B79E1C3D5E667&ghsh=0&ghacc=0&ghpl=");
            }
            else
            {
                UIWindow.Instance.openBrowserUrl("https://cn.bing.com/search?q=adb+commands+list&FORM=QSRE5");
            }
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Checks run in order: name, then command, then, when adding only, duplicate name and size
        /// limit. The first failure shows its message and returns, leaving the dialog open.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var name = tbname.Text;
            if (string.IsNullOrEmpty(name))
            {
                errNameFail.Visibility = Visibility.Visible;
                errNameFail.Text = MultiLanguageForXAML.LanService.Get("adbDialog.edit.error.noName");
                return;
            }
            var value = tbvalue.Text;
            if (string.IsNullOrEmpty(value))
            {
                errNameValue.Visibility = Visibility.Visible;
                errNameValue.Text = MultiLanguageForXAML.LanService.Get("adbDialog.edit.error.empty");
                return;
            }
            if (!isEdit)
            {
                // Duplicates are checked against the view model's list by exact name.
                if (PublicVar.ADBWindow.ViewModel.AdbInfoItems.Any(x => x.name == tbname.Text))
                {
                    errNameFail.Visibility = Visibility.Visible;
                    errNameFail.Text = MultiLanguageForXAML.LanService.Get("adbDialog.edit.error.hasName");
                    return;
                }
                // Count > 1000 means adding is refused once 1001 items exist.
                if (PublicVar.ADBWindow.ViewModel.AdbInfoItems.Count > 1000)
                {
                    errNameValue.Visibility = Visibility.Visible;
                    errNameValue.Text = MultiLanguageForXAML.LanService.Get("adbDialog.edit.error.maxLimit");
                    return;
                }
            }
           
            // Reloads the stored list from settings rather than using the view model, and treats a
            // missing list as empty.
            var tempadb = PublicVar.Setting.adbInfo.ToObject<List<AdbInfoItem>>();
            if (tempadb == null)
            {
                tempadb = new List<AdbInfoItem>();
            }
            if (isEdit)
            {
                // The stored item with the matching id is updated and saved first. The view model
                // copy is updated afterwards, if present.
                var item = tempadb.FirstOrDefault(x => x.id == id);
                item.value = value;
                item.name = tbname.Text;
                UIWindow.Instance.setSetting("adbInfo", tempadb.ToJson());

                var newitem = PublicVar.ADBWindow.ViewModel.AdbInfoItems.FirstOrDefault(x => x.id == id);
                if (newitem != null)
                {
                    newitem.value = value;
                    newitem.name = tbname.Text;
                }
            }
            else
            {
                // New items get a time-based id and are marked local with type "adb". They are
                // saved before being shown in the ADB window.
                var newitem = new AdbInfoItem() { id = TimeHelp.ConvertDateTimeToInt(DateTime.Now), name = tbname.Text, value = value, isLocal = true, type = "adb" };
                tempadb.Add(newitem);
                UIWindow.Instance.setSetting("adbInfo", tempadb.ToJson());
                PublicVar.ADBWindow.ViewModel.AdbInfoItems.Add(newitem);
            }
            // Hides any earlier error messages before reporting success and closing.
            errNameFail.Visibility = Visibility.Collapsed;
            errNameValue.Visibility = Visibility.Collapsed;
            PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("adbDialog.save.success"));
            Close();
        }
    }
}
