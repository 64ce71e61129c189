// Stand-in for WPF-UI 2.0.x (lepoco), written for ValdeTec: Wpf.Ui.Appearance enums.
namespace Wpf.Ui.Appearance
{
    /// <summary>Application theme.</summary>
    public enum ThemeType
    {
        Unknown,
        Light,
        Dark
    }

    /// <summary>Window backdrop kind (Mica is drawn by Windows 11; here it only selects the plain theme background).</summary>
    public enum BackgroundType
    {
        None,
        Mica
    }
}
