// Stand-in for WPF-UI 2.0.x (lepoco), written for ValdeTec: only the types and members ValdeTec uses.
using System.Windows.Markup;

[assembly: XmlnsPrefix("http://schemas.lepo.co/wpfui/2022/xaml", "ui")]
[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui")]
[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Common")]
[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]
[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Markup")]
[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Appearance")]

namespace Wpf.Ui
{
    /// <summary>Points at this assembly (upstream keeps the same helper in the root namespace).</summary>
    public static class UiAssembly
    {
        public static System.Reflection.Assembly Assembly => typeof(UiAssembly).Assembly;
    }
}

namespace Wpf.Ui.Animations
{
    /// <summary>Page transition kinds, as upstream names them.</summary>
    public enum TransitionType
    {
        None,
        FadeIn,
        FadeInWithSlide,
        SlideBottom,
        SlideRight,
        SlideLeft
    }
}
