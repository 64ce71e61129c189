// Stand-in for WPF-UI 2.0.x (lepoco), written for ValdeTec: Wpf.Ui.Controls.Interfaces.
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Mvvm.Contracts;

namespace Wpf.Ui.Controls.Interfaces
{
    /// <summary>A navigation control: shows pages in a frame.</summary>
    public interface INavigation
    {
        Frame? Frame { get; set; }
        IPageService? PageService { get; set; }
        bool Navigate(Type pageType);
    }

    /// <summary>A dialog shown over a window, with a left and a right button.</summary>
    public interface IDialogControl
    {
        /// <summary>Which button closed the dialog.</summary>
        public enum ButtonPressed
        {
            None,
            Left,
            Right
        }

        string ButtonLeftName { get; set; }
        string ButtonRightName { get; set; }
        double DialogWidth { get; set; }
        double DialogHeight { get; set; }

        /// <summary>Shows the dialog and completes when a button is pressed.</summary>
        Task<ButtonPressed> ShowAndWaitAsync(string title, string message);

        bool Hide();
    }
}
