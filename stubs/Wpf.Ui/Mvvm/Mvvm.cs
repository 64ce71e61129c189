// Stand-in for WPF-UI 2.0.x (lepoco), written for ValdeTec: MVVM contracts and the plain services the app host registers.
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls.Interfaces;
using Wpf.Ui.Markup;
using Wpf.Ui.Mvvm.Contracts;

namespace Wpf.Ui.Mvvm.Contracts
{
    /// <summary>A window that hosts navigation.</summary>
    public interface INavigationWindow
    {
        Frame GetFrame();
        INavigation GetNavigation();
        bool Navigate(Type pageType);
        void SetPageService(IPageService pageService);
        void ShowWindow();
        void CloseWindow();
    }

    /// <summary>Navigates the navigation control of the main window.</summary>
    public interface INavigationService
    {
        INavigation? GetNavigationControl();
        void SetNavigationControl(INavigation navigation);
        void SetPageService(IPageService pageService);
        bool Navigate(Type pageType);
    }

    /// <summary>Gives page instances (usually from the DI container).</summary>
    public interface IPageService
    {
        T? GetPage<T>() where T : class;
        FrameworkElement? GetPage(Type pageType);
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
        private INavigation? _navigation;
        private IPageService? _pageService;

        public INavigation? GetNavigationControl() => _navigation;

        public void SetNavigationControl(INavigation navigation)
        {
            _navigation = navigation;
            if (_pageService != null)
                _navigation.PageService = _pageService;
        }

        public void SetPageService(IPageService pageService)
        {
            _pageService = pageService;
            if (_navigation != null)
                _navigation.PageService = pageService;
        }

        public bool Navigate(Type pageType) => _navigation != null && _navigation.Navigate(pageType);
    }

    /// <summary>Switches the theme of the <see cref="ThemesDictionary"/> merged into the application resources.</summary>
    public class ThemeService : IThemeService
    {
        public ThemeType GetTheme() => ThemesDictionary.Find()?.Theme ?? ThemeType.Unknown;

        public bool SetTheme(ThemeType themeType)
        {
            var dictionary = ThemesDictionary.Find();
            if (dictionary == null || themeType is not (ThemeType.Light or ThemeType.Dark))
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
