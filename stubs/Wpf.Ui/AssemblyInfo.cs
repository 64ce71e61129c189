// Stand-in for WPF-UI 2.0.x (lepoco), written for ValdeTec: only the types and members ValdeTec uses.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]
[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Markup")]

namespace Wpf.Ui
{
    /// <summary>Only keeps the namespace, which a using names; nothing in it is called.</summary>
    public static class UiAssembly
    {
    }
}

namespace Wpf.Ui.Animations
{
    /// <summary>Only keeps the namespace, which a using names; nothing in it is called.</summary>
    public enum TransitionType
    {
        None
    }
}
