// Stand-in for WPF-UI 2.0.x (lepoco), written for ValdeTec: builds the plain templates of the stand-in controls.
using System.Windows.Markup;

namespace Wpf.Ui.Controls
{
    internal static class Templates
    {
        private const string Namespaces =
            " xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"" +
            " xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"" +
            " xmlns:ui=\"clr-namespace:Wpf.Ui.Controls;assembly=Wpf.Ui\"";

        /// <summary>Parses a template whose root element is written as "&lt;Root NS ..." (NS is replaced by the namespaces).</summary>
        public static T Parse<T>(string xaml) => (T)XamlReader.Parse(xaml.Replace(" NS", Namespaces, StringComparison.Ordinal));
    }
}
