/*
 * Shows a dialog for choosing a JSON key-mapping file from the folder formed by PublicVar.AppPath
 * and MainWindow.RecordOperate, importing another file into that folder, and starting the device's
 * HostDevicePage with the chosen file. The constructor registers the window through
 * PublicVar.SetMapKeyboardWindow, and the closing handler clears that registration, runs
 * CloseAction and reactivates the owner. The action button starts disabled and is enabled once the
 * combo box holds a non-empty selection. SetSaveJson and the import handler both refresh the view
 * model with Init before selecting an item by its bare file name.
 */
using ValdeTec.Helpers;
using ValdeTec.Models;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using ValdeTec.Views.Pages;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Wpf.Ui.Controls;
using Grid = System.Windows.Controls.Grid;
using Point = System.Windows.Point;

namespace ValdeTec.Views.Windows
{
    public partial class MapKeyboardWindow : UiWindow
    {
        private bool isTxt = false;
        public MapKeyboardWindowViewModel ViewModel { get; }
        public Action CloseAction;

        public MapKeyboardWindow(MapKeyboardWindowViewModel _ViewModel)
        {
            ViewModel = _ViewModel;
            ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("system.mapkeyboard");
         
            DataContext = this;
            InitializeComponent();
            Title = ViewModel.WindowTitle;
            PublicVar.SetMapKeyboardWindow(this);
            // Disabled until a mapping file is selected; actionButton_Click still checks the
            // selection itself.
            actionButton.IsEnabled = false;
            Closing += OnWindowClosing;
            // The {path} placeholder in the tip becomes the same folder that imports are copied
            // into and that actionButton_Click reads from.
            mapkeyboardTip2Tb.Text = MultiLanguageForXAML.LanService.Get("system.mapkeyboardTip2").Replace("{path}",Path.Combine(PublicVar.AppPath, MainWindow.RecordOperate));
        }
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            PublicVar.SetMapKeyboardWindow(null);
            CloseAction?.Invoke();
            Owner?.Activate();
        }
        /// <summary>
        /// Re-reads the title and tip strings; unlike the constructor, it falls back to
        /// "MapKeyboard" when the title lookup yields null or empty.
        /// </summary>
        public void InitTitle()
        {
            ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("system.mapkeyboard");
            if (string.IsNullOrEmpty(ViewModel.WindowTitle))
            {
                ViewModel.WindowTitle = "MapKeyboard";
            }
            Title = ViewModel.WindowTitle;
            mapkeyboardTip2Tb.Text = MultiLanguageForXAML.LanService.Get("system.mapkeyboardTip2").Replace("{path}", Path.Combine(PublicVar.AppPath, MainWindow.RecordOperate));
        }
        private void ComboxSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            // Only enables the button; clearing the selection later does not disable it again.
            if (comboBox!=null&& comboBox.SelectedItem != null && !string.IsNullOrEmpty(comboBox.SelectedItem.ToString()))
            {
                actionButton.IsEnabled = true;
            }
        }
        private void tipAction_Click(object sender, RoutedEventArgs e)
        {
            UIWindow.Instance.openBrowserUrl($"http://keymap-help.example:6662?par={ViewModel.DeviceId}");
        }
        /// <summary>
        /// Only the file name part of the argument is selected, after Init, so a caller can pass a
        /// full path.
        /// </summary>
        public void SetSaveJson(string failneme)
        {
            ViewModel.Init();
            comboxSelect.SelectedItem = Path.GetFileName(failneme);
        }
        private void OpenPath_Click(object sender, RoutedEventArgs e)
        {
            string fiter = "JSON File (*.json)|*.json";
            var files = UIWindow.Instance.selectFileSend(fiter, MultiLanguageForXAML.LanService.Get("system.mapkeyboard.custom"), false, 1);
            if (files != null && files.Count > 0)
            {
                var sourceFilePath = files.FirstOrDefault().FileName;
                var targetFolder = Path.Combine(PublicVar.AppPath, MainWindow.RecordOperate);
                var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(sourceFilePath);
                var fileExtension = Path.GetExtension(sourceFilePath);
                var targetFilePath = Path.Combine(targetFolder, fileNameWithoutExtension + fileExtension);

                try
                {
                    // Appends an increasing counter until the name is free: if keys.json and
                    // keys(1).json exist, the copy lands as keys(2).json. Overwrite is off, so an
                    // existing file is not replaced.
                    int count = 1;
                    while (File.Exists(targetFilePath))
                    {
                        targetFilePath = Path.Combine(targetFolder, $"{fileNameWithoutExtension}({count}){fileExtension}");
                        count++;
                    }
                    File.Copy(sourceFilePath, targetFilePath, false);
                }
                catch (Exception)
                {
                }

                // Runs even when the copy threw, so the list is refreshed and the computed target
                // name is selected either way.
                ViewModel.Init();
                comboxSelect.SelectedItem = Path.GetFileName(targetFilePath);

            }
            // Also reached when the picker was cancelled, so a selection made earlier still
            // enables the button.
            if (!string.IsNullOrEmpty(comboxSelect.Text))
            {
                actionButton.IsEnabled = true;
            }
        }
        private void Tutorial_Click(object sender, MouseButtonEventArgs e)
        {
            if (MainWindow.oemDicInfo.TryGetValue("url", out string url))
            {
                UIWindow.Instance.openBrowserUrl(Path.Combine(url,$"help.html#keymap"));
            }
        }
        private void actionButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the name is null, which the empty check below rejects along
            // with an item whose text is empty.
            var name = comboxSelect.SelectedItem?.ToString();
            if (string.IsNullOrEmpty(name))
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("system.mapkeyboard.actionfail"));
                return;
            }
            // If no HostDevicePage is registered for ViewModel.DeviceId, nothing is started and
            // the window stays open.
            if (PublicVar.HostDevicePageDic.TryGetValue(ViewModel.DeviceId, out HostDevicePage hostDevicePage))
            {
                // GetFileName strips any directory part of the item text, so the path points
                // inside the mapping folder.
                string path = Path.Combine(PublicVar.AppPath, MainWindow.RecordOperate, Path.GetFileName(name));
                hostDevicePage.StartGame(path);
                Close();
            }
        }
        private void ComboBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                // Toggling on mouse-up lets a click anywhere on the combo box open or close the
                // list; marking the event handled stops other handlers from reacting to the same
                // click.
                comboBox.IsDropDownOpen = !comboBox.IsDropDownOpen;
                e.Handled = true;
            }
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
