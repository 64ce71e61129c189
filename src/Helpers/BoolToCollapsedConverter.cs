/*
 * Maps a boolean binding to Visibility: only a boxed true shows the element, so false, null or any
 * non-bool value collapses it.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ValdeTec.Helpers
{
    /// <summary>true → Visible, anything else → Collapsed.</summary>
    public class BoolToCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Converting back gives true only for Visible; Hidden, Collapsed or a value that is not a
        /// Visibility all give false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value is Visibility visibility && visibility == Visibility.Visible;
    }
}
