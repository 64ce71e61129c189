using System.Windows;
using Wpf.Ui.Mvvm.Contracts;

namespace ValdeTec.Services
{
    /// <summary>Gives pages from the DI container.</summary>
    public class PageService : IPageService
    {
        private readonly IServiceProvider _serviceProvider;

        public PageService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public T GetPage<T>() where T : class
            => _serviceProvider.GetService(typeof(T)) as T;

        public FrameworkElement GetPage(Type pageType)
            => _serviceProvider.GetService(pageType) as FrameworkElement;
    }
}
