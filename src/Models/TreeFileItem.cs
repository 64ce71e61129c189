/*
 * Models a node of the phone file tree. The toolkit source generator turns each underscored field
 * into a notifying property such as Name or Children, while IsSearched is a plain flag that raises
 * no change.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace MyTreeView.Local.Models
{
    /// <summary>
    /// 手机文件树的一个节点。Children 在选中时才加载一层，IsSearched 标记已加载过。
    /// </summary>
    public partial class TreeFileItem : ObservableObject
    {
        [ObservableProperty]
        private string _name;

        [ObservableProperty]
        private string _path;

        [ObservableProperty]
        private string _size;

        /// <summary>
        /// "Folder" 或 "File"
        /// </summary>
        [ObservableProperty]
        private string _type;

        [ObservableProperty]
        private int _depth;

        [ObservableProperty]
        private ObservableCollection<TreeFileItem> _children;

        public bool IsSearched { get; set; }
    }
}
