// Stand-in for WPF-UI 2.0.x (lepoco), written for ValdeTec: Wpf.Ui.Controls.Interfaces.
namespace Wpf.Ui.Controls.Interfaces
{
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
        double DialogHeight { get; set; }

        /// <summary>Shows the dialog and completes when a button is pressed.</summary>
        Task<ButtonPressed> ShowAndWaitAsync(string title, string message);

        void Hide();
    }
}
