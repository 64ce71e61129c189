// Stand-in for WPF-UI 2.0.x (lepoco), written for ValdeTec: Wpf.Ui.Appearance enums.
namespace Wpf.Ui.Appearance
{
    /// <summary>Application theme.</summary>
    public enum ThemeType
    {
        Unknown,
        HighContrast,
        Light,
        Dark
    }

    /// <summary>Window backdrop kind (Mica and friends are drawn by Windows 11; here they only select the plain theme background).</summary>
    public enum BackgroundType
    {
        Unknown,
        None,
        Auto,
        Tabbed,
        Mica,
        Acrylic
    }
}
