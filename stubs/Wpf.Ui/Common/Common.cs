// Stand-in for WPF-UI 2.0.x (lepoco), written for ValdeTec: Wpf.Ui.Common enums and interfaces.
namespace Wpf.Ui.Common
{
    /// <summary>Look of a control (colours of a button and the like).</summary>
    public enum ControlAppearance
    {
        Primary,
        Secondary,
        Danger
    }

    /// <summary>Fluent icon names (regular style) that ValdeTec shows.</summary>
    public enum SymbolRegular
    {
        Empty,
        Add20,
        Add24,
        Add32,
        AppFolder20,
        AppsAddIn20,
        ArrowClockwise24,
        ArrowCounterclockwise16,
        ArrowDown16,
        ArrowExportLtr24,
        ArrowExportRtl24,
        ArrowHookUpLeft16,
        ArrowLeft16,
        ArrowRight16,
        ArrowRotateClockwise20,
        ArrowUp16,
        BrightnessHigh24,
        Chat24,
        ChevronLeft24,
        ChevronRight24,
        ClipboardArrowRight20,
        Copy24,
        Cut20,
        Delete24,
        DesktopArrowRight20,
        DesktopKeyboard24,
        DocumentArrowUp16,
        Edit20,
        FullScreenMaximize24,
        FullScreenMinimize24,
        Home16,
        Home20,
        Info24,
        KeyCommand20,
        Keyboard20,
        MoreCircle32,
        Navigation16,
        Navigation20,
        Open20,
        PanelLeft24,
        PhoneDismiss20,
        PhoneLock20,
        QuestionCircle24,
        Speaker116,
        Speaker248,
        StreamInputOutput20,
        Wallpaper20,
        WeatherMoon12,
        WeatherMoon24,
        WeatherSunny12
    }
}

namespace Wpf.Ui.Common.Interfaces
{
    /// <summary>A view that exposes its view model.</summary>
    public interface INavigableView<out T>
    {
    }
}
