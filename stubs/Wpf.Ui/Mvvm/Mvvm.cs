// Stand-in for WPF-UI 2.0.x (lepoco), written for ValdeTec: MVVM contracts and the plain services the app host registers.
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls.Interfaces;
using Wpf.Ui.Markup;
using Wpf.Ui.Mvvm.Contracts;

namespace Wpf.Ui.Mvvm.Contracts
{
    /// <summary>A window that hosts navigation.</summary>
    public interface INavigationWindow
    {
        void ShowWindow();
    }

    /// <summary>The navigation service the main view model is given.</summary>
    public interface INavigationService
    {
    }

    /// <summary>Reads and changes the application theme.</summary>
    public interface IThemeService
    {
        ThemeType GetTheme();
        bool SetTheme(ThemeType themeType);
    }

    /// <summary>Holds the dialog control pages and windows show their messages in.</summary>
    public interface IDialogService
    {
        void SetDialogControl(IDialogControl dialogControl);
        IDialogControl GetDialogControl();
    }
}

namespace Wpf.Ui.Mvvm.Services
{
    public class NavigationService : INavigationService
    {
    }

    /// <summary>Switches the theme of the <see cref="ThemesDictionary"/> merged into the application resources.</summary>
    public class ThemeService : IThemeService
    {
        public ThemeType GetTheme() => ThemesDictionary.Find()?.Theme ?? ThemeType.Unknown;

        public bool SetTheme(ThemeType themeType)
        {
            var dictionary = ThemesDictionary.Find();
            if (dictionary == null)
                return false;
            dictionary.Theme = themeType;
            return true;
        }
    }

    public class DialogService : IDialogService
    {
        private IDialogControl? _dialogControl;

        public void SetDialogControl(IDialogControl dialogControl) => _dialogControl = dialogControl;

        public IDialogControl GetDialogControl()
            => _dialogControl ?? throw new InvalidOperationException("No dialog control has been set.");
    }
}
