/*
 * Holds the state of a three-step ADB merge window: which step panel is visible and which steps
 * count as met. Each ShowStep method sets exactly one of the three visibility flags to true. The
 * constructor starts at step 1. ShowStep2 marks the first step met and ShowStep3 the second, and
 * no method here clears those flags or sets IsThreeMet.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Wpf.Ui.Common;

namespace ValdeTec.ViewModels
{
    public partial class AdbMergeWindowViewModel : ObservableObject
    {


        [ObservableProperty]
        public string _windowTitle;

        [ObservableProperty]
        private string _adbPath;

        [ObservableProperty]
        private bool _isStep1Visible;

        [ObservableProperty]
        private bool _isStep2Visible;

        [ObservableProperty]
        private bool _isStep3Visible;


        [ObservableProperty]
        private bool _isFirstMet;

        [ObservableProperty]
        private bool _isTwoMet;

        [ObservableProperty]
        private bool _isThreeMet;

        public AdbMergeWindowViewModel()
        {


            ShowStep1();
        }

        /// <summary>
        /// Leaves the met flags untouched, so going back to step 1 still shows earlier steps as
        /// met.
        /// </summary>
        public void ShowStep1()
        {
            IsStep1Visible = true;
            IsStep2Visible = false;
            IsStep3Visible = false;
        }

        public void ShowStep2()
        {
            IsStep1Visible = false;
            IsStep2Visible = true;
            IsStep3Visible = false;
            IsFirstMet = true;
        }

        /// <summary>
        /// Only IsTwoMet is set here, so IsFirstMet stays false if this is reached without calling
        /// ShowStep2.
        /// </summary>
        public void ShowStep3()
        {
            IsStep1Visible = false;
            IsStep2Visible = false;
            IsStep3Visible = true;
            IsTwoMet = true;

        }

    }
}
