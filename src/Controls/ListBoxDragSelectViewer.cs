using System.Windows.Controls;

namespace ValdeTec.Controls
{
    /// <summary>
    /// ScrollViewer a ListBox template may name "listBoxDragSelectViewer"; isOriDrop leaves a drag to the
    /// ListBox's own handling. The DevicePage ListBox template has none, so MainWindow finds no viewer.
    /// </summary>
    public class ListBoxDragSelectViewer : ScrollViewer
    {
        public bool isOriDrop;
    }
}
