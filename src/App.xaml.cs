using System.Threading;
using System.Windows;
using System.Windows.Media;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ValdeTec.Services;
using ValdeTec.Tools;
using ValdeTec.ViewModels;
using ValdeTec.Views.Pages;
using ValdeTec.Views.Windows;
using Wpf.Ui.Mvvm.Contracts;
using Wpf.Ui.Mvvm.Services;

namespace ValdeTec
{
    public partial class App : Application
    {
        /// <summary>When set, the main window locks the program (MainWindow.Exit) on its next message.</summary>
        public static bool IsBroken = false;

        /// <summary>WPF renders with the graphics card (render tier above 0).</summary>
        public static bool IsGPUEnable = false;

        /// <summary>Single-instance handle: a second start signals it and quits; the first one comes to the front.</summary>
        public static EventWaitHandle ProgramStarted;

        private static IHost _host;

        private async void OnStartup(object sender, StartupEventArgs e)
        {
            ProgramStarted = new EventWaitHandle(false, EventResetMode.AutoReset, "ValdeTec.ProgramStarted", out bool createdNew);
            if (!createdNew)
            {
                ProgramStarted.Set();
                Shutdown();
                return;
            }
            // The program reads oem\, Scripts\ and type.txt relative to the working folder.
            Environment.CurrentDirectory = PublicVar.AppPath;

            await PublicVar.LoadSetting();
            FlashLogger.Info($"start {PublicVar.Title} {PublicVar.Version}");
            await PublicVar.LoadDeviceInfos();
            IsGPUEnable = (RenderCapability.Tier >> 16) > 0;

            _host = Host.CreateDefaultBuilder()
                .ConfigureServices(services =>
                {
                    services.AddHostedService<ApplicationHostService>();
                    services.AddSingleton<IThemeService, ThemeService>();
                    services.AddSingleton<IDialogService, DialogService>();
                    services.AddSingleton<INavigationService, NavigationService>();
                    services.AddSingleton<INavigationWindow, MainWindow>();
                    services.AddSingleton<MainWindowViewModel>();
                    services.AddSingleton<DevicePage>();
                    services.AddSingleton<NumberPage>();
                    services.AddSingleton<DeviceViewModel>();
                })
                .Build();
            await _host.StartAsync();
        }

        private async void OnExit(object sender, ExitEventArgs e)
        {
            if (_host != null)
            {
                await _host.StopAsync();
                _host.Dispose();
            }
        }

        /// <summary>Writes the program and machine facts to the log.</summary>
        public static void Log2()
        {
            FlashLogger.Info($"{PublicVar.Title} {PublicVar.Version} | {Environment.OSVersion} | {(Environment.Is64BitProcess ? "x64" : "x86")} | cpu {Environment.ProcessorCount} | gpu {IsGPUEnable} | {PublicVar.CurrentCulture}");
        }
    }
}
