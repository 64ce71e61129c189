/*
 * Backs a dialog that browses a device's storage as a tree that loads on demand, starting from the
 * "sdcard" folder. The constructor lists the top level. Each later Selection of an unexpanded
 * folder lists that folder into the item's own Children collection, one depth deeper. The
 * IsSearched flag on each item stops a folder from being listed twice and is cleared again when a
 * listing fails. The selected node is remembered so DeleteCurrentItem can later detach it from the
 * tree.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValdeTec.Model;
using ValdeTec.Models;
using ValdeTec.UIHandle;
using MultiLanguageForXAML;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace ValdeTec.ViewModels
{
    public partial class BrowsePhoneFileWindowModel : ObservableObject
    {
        /// <summary>
        /// Set by Selection from the chosen item's type and left unchanged when the type is neither
        /// "Folder" nor "File".
        /// </summary>
        public bool isSelectFolder;

        [ObservableProperty]
        private ObservableCollection<MyTreeView.Local.Models.TreeFileItem> _files;

        [ObservableProperty]
        private ObservableCollection<string> _AdbHistoryItems;

        [ObservableProperty]
        public string _windowTitle;

        [ObservableProperty]
        public string _deviceId;

        [ObservableProperty]
        public string _selectedItem;

        [ObservableProperty]
        public bool _isExport;

        [ObservableProperty]
        public bool _isAction;

        [ObservableProperty]
        public string _confirm;

        [ObservableProperty]
        public string _cancel;

        [ObservableProperty]
        private ObservableCollection<PullFileItem> _pullFileList;

        /// <summary>
        /// GetFiles is not awaited, so entries that arrive after its first await are added to the
        /// local collection after it has already been assigned to Files.
        /// </summary>
        public BrowsePhoneFileWindowModel(string deviceId, bool export)
        {
            Confirm = LanService.Get("global.confirm");
            Cancel = LanService.Get("global.cancel");
            IsExport = export;
            DeviceId = deviceId;
            int depth = 0;
            const string root = "sdcard";
            var files = new ObservableCollection<MyTreeView.Local.Models.TreeFileItem>();
            GetFiles(root, files, depth);
            Files = files;
            PullFileList = new ObservableCollection<PullFileItem>();
        }

        /// <summary>
        /// Adds one item per entry of the folder at root to source, each with an empty Children
        /// collection that is filled on later expansion. Export mode lists both files and folders.
        /// The other mode fetches only names, and every one of them is typed as a folder. Paths are
        /// joined with "/": root "sdcard" and entry "DCIM" give "sdcard/DCIM", which a later
        /// Selection passes back as root.
        /// </summary>
        private async void GetFiles(string root, ObservableCollection<MyTreeView.Local.Models.TreeFileItem> source, int depth)
        {
            try
            {
                if (IsExport)
                {
                    var data = await UIMasterControl.Instance.getFile(DeviceId, root);
                    foreach (FileData fileData in data)
                    {
                        var children = new ObservableCollection<MyTreeView.Local.Models.TreeFileItem>();                    
                        var file = new MyTreeView.Local.Models.TreeFileItem()
                        {
                            Name = fileData.Name,
                            Path = root +"/"+ fileData.Name,
                            Size =null ,
                            Type = fileData.isFile ? "File" : "Folder",
                            Depth = depth,
                            Children = children,
                        };
                        source.Add(file);
                    }
                }
                else
                {
                    var data = await UIMasterControl.Instance.getCatalog(DeviceId, root);
                    foreach (var data2 in data)
                    {
                        var children = new ObservableCollection<MyTreeView.Local.Models.TreeFileItem>();
                        var file = new MyTreeView.Local.Models.TreeFileItem()
                        {
                            Name = data2,
                            Path = root + "/" + data2,
                            Size = null,
                            Type = "Folder",
                            Depth = depth,
                            Children = children,
                        };
                        source.Add(file);
                    }
                }
            }
            catch (Exception)
            {
                // Listing failed; keep whatever entries were already added.
                foreach (var owner in FindOwners(Files, source))
                {
                    // Clearing IsSearched on the folder that owns this collection lets the next
                    // Selection retry the listing. The top-level collection has no owning item, so
                    // nothing is reset for it.
                    owner.IsSearched = false;
                }
            }

        }

        /// <summary>
        /// Yields every item, at any depth under items, whose Children is the same collection
        /// instance as children, compared by reference rather than by contents.
        /// </summary>
        private static IEnumerable<MyTreeView.Local.Models.TreeFileItem> FindOwners(ObservableCollection<MyTreeView.Local.Models.TreeFileItem> items, ObservableCollection<MyTreeView.Local.Models.TreeFileItem> children)
        {
            if (items == null) yield break;
            foreach (var item in items.ToList())
            {
                if (ReferenceEquals(item.Children, children)) yield return item;
                foreach (var found in FindOwners(item.Children, children)) yield return found;
            }
        }

        [RelayCommand]
        private void Selection(MyTreeView.Local.Models.TreeFileItem item)
        {
            SelectTreeFileItem = item;
            if (item.Type == "Folder")
            {
                isSelectFolder = true;
            }
            else if (item.Type == "File")
            {
                isSelectFolder = false;
            }
            IsAction = true;
            SelectedItem = item.Path;
            // Entries named "." or ".." are never expanded. IsSearched is set before the listing
            // starts, so a second click while the listing is pending does not list the folder
            // again.
            if (!item.IsSearched && item.Name != "." && item.Name != "..")
            {
                item.IsSearched = true;
                if (item.Type == "Folder")
                {
                    GetFiles(item.Path, item.Children, item.Depth + 1);
                }
            }
        }

        /// <summary>
        /// The item last passed to Selection; DeleteCurrentItem removes this node from the tree.
        /// </summary>
        public MyTreeView.Local.Models.TreeFileItem SelectTreeFileItem;
        public void DeleteCurrentItem()
        {
            RemoveNode(Files, SelectTreeFileItem);
        }

        /// <summary>
        /// Checks the top level first, then searches each root's subtree depth-first and stops
        /// after the first removal, so only one occurrence is removed.
        /// </summary>
        public void RemoveNode(ObservableCollection<MyTreeView.Local.Models.TreeFileItem> _files, MyTreeView.Local.Models.TreeFileItem nodeToRemove)
        {
            if (_files.Contains(nodeToRemove))
            {
                _files.Remove(nodeToRemove);
                return;
            }
            foreach (var node in _files)
            {
                if (RemoveNodeRecursive(node, nodeToRemove)) return;
            }
        }


        /// <summary>
        /// Returns true once nodeToRemove has been found and removed among parent's descendants; a
        /// node with null Children ends that branch.
        /// </summary>
        private bool RemoveNodeRecursive(MyTreeView.Local.Models.TreeFileItem parent, MyTreeView.Local.Models.TreeFileItem nodeToRemove)
        {
            if (parent.Children == null) return false;
            if (parent.Children.Contains(nodeToRemove))
            {
                parent.Children.Remove(nodeToRemove);
                return true;
            }
            foreach (var child in parent.Children)
            {
                if (RemoveNodeRecursive(child, nodeToRemove)) return true;
            }
            return false;
        }


    }
}
