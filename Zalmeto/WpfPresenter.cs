using System.Windows;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Zalmeto
{
    // A view model shown with ShowViewModel becomes the main window's content; the DataTemplates pick its view.
    public class WpfPresenter : IMvxViewDispatcher
    {
        private readonly Window _window;

        public WpfPresenter(Window window)
        {
            _window = window;
        }

        public bool ShowViewModel(MvxViewModelRequest request)
        {
            // View models create dispatcher objects and capture the UI context: load them on the UI thread.
            _window.Dispatcher.Invoke(() => _window.Content = Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request));
            return true;
        }
    }
}
