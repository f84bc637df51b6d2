/*
 * Base for gallery items, adding an Open command to the selection behaviour. Opening logs an
 * analytics action and raises Opened for the owning gallery. Web photo URLs are built through the
 * repository given to the constructor.
 */
using System;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Plugins.Analytics;

namespace Zalmeto.UI.ViewModels
{
    public abstract class GalleryDisplayItem : SelectableDisplayItem
    {
        protected IPhotoRepository _photoRepository;

        /// <summary>
        /// Analytics comes from the MvvmCross IoC container, so IAnalyticsService must be
        /// registered before any item is created.
        /// </summary>
        public GalleryDisplayItem(IPhotoRepository photoRepository)
        {
            _photoRepository = photoRepository;
            _analyticsService = Mvx.Resolve<IAnalyticsService>();
        }

        private IAnalyticsService _analyticsService;

        private MvxCommand _openCommand;
        public ICommand OpenCommand
        {
            get
            {
                _openCommand = _openCommand ?? new MvxCommand(RaiseOpened);
                return _openCommand;
            }
        }

        public event EventHandler Opened;
        protected void RaiseOpened()
        {
            _analyticsService.FirePageAction("Double-Click-to-Open[Event]");
            // The handler list is read once, before the lock, and that snapshot is what gets
            // invoked.
            var handler = Opened;
            lock (this)
            {
                if (handler != null) handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Delegates to the repository, defaulting to a 200 by 200 size.
        /// </summary>
        internal string GetWebPhotoUrl(string id, int width = 200, int height = 200)
        {
            return _photoRepository.GetWebPhotoUrl(id, width, height);
        }
    }
}
