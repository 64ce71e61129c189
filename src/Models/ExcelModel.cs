/*
 * Holds one cell's data for binding: column number, text, the IsHander flag and font styling such
 * as brush, weight, style and decorations.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ValdeTec.Models
{
    public class ExcelModel : ObservableObject
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            // Only IsSelected raises PropertyChanged, and only when the value actually changes;
            // the other properties do not notify bound controls when set.
            set => SetProperty(ref _isSelected, value);
        }

        public bool IsHander { get; set; }

         public int Column { get; set; }
        public string Text { get; set; }

        public System.Windows.Media.SolidColorBrush Foreground { get; set; }

        public System.Windows.FontWeight FontWeight { get; set; }

        public System.Windows.FontStyle FontStyle { get; set; }

        public System.Windows.TextDecorationCollection TextDecoration { get; set; }

        //是否开启设置前景色
        public bool IsForeground { get; set; }



    }

}
