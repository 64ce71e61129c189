using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ValdeTec.Views.Pages;
using ValdeTec.Views.Windows;
using Wpf.Ui.Mvvm.Contracts;

namespace ValdeTec.Services
{
    /// <summary>Creates the main window and the device page, registers them in PublicVar, puts the number page in the window's number frame and shows the window.</summary>
    public class ApplicationHostService : IHostedService
    {
        private readonly IServiceProvider _serviceProvider;

        public ApplicationHostService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            var navigationWindow = _serviceProvider.GetRequiredService<INavigationWindow>();
            PublicVar.SetThisWin((MainWindow)navigationWindow);
            PublicVar.SetDevicePage(_serviceProvider.GetRequiredService<DevicePage>());
            PublicVar.ThisWin.NumberFrame.Navigate(_serviceProvider.GetRequiredService<NumberPage>());
            navigationWindow.ShowWindow();
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
