using System;
using System.Globalization;
using System.Windows.Data;

namespace ValdeTec.Controls
{
    /// <summary>
    /// bool → double: VisibleValue for true, InvisibleValue otherwise (e.g. the opacity of the FPS
    /// text in DevicePage).
    /// </summary>
    public class NumberConverter : IValueConverter
    {
        public double VisibleValue { get; set; } = 1.0;

        public double InvisibleValue { get; set; } = 0.0;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? VisibleValue : InvisibleValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double d && d == VisibleValue;
        }
    }
}
