/*
 * Describes the gallery host view model: six child gallery view models, a visibility flag for
 * each, the selected tab and page, and the MvvmCross lifecycle, state and property-change members,
 * so callers can drive it through the interface alone. It extends cluster navigation, so an
 * implementer also supplies open, back, share, backup and download entry points.
 */
using Cirrious.MvvmCross.ViewModels;
using System.ComponentModel;
using Zalmeto.UI.ViewModels.Interfaces;

namespace Zalmeto.UI.ViewModels
{
    public interface IMyZalmetoViewModel : INavigateCluster
    {
        ClusterGalleryViewModel AlbumGalleryViewModel { get; }
        CalenderGalleryViewModel CalenderGalleryViewModel { get; }
        ExchangeGalleryViewModel ExchangeGalleryViewModel { get; }
        ExchangePhotoGalleryViewModel ExchangePhotoGalleryViewModel { get; }
        PhotoGalleryViewModel PhotoGalleryViewModel { get; }
        LightBoxViewModel LightBoxViewModel { get; }
        /// <summary>
        /// There is one visibility flag for each of the six child view model properties above.
        /// </summary>
        bool IsExchangeVisible { get; }
        bool IsCalenderVisible { get; }
        bool IsAlbumVisible { get; }
        bool IsPhotoVisible { get; }
        bool IsExchangePhotoVisible { get; }
        bool IsLightBoxVisible { get; }
        GalleryView CurrentTab { get; set; }
        GalleryPages CurrentPage { get; set; }
        MvxRequestedBy RequestedBy { get; set; }

        void Init(IMvxBundle parameters);
        void ReloadState(IMvxBundle state);
        void Start();
        bool ShowAlbumTutorial { get; set; }
        bool ShowPhotoExchangeTutorial { get; set; }
        void SaveState(IMvxBundle state);
        bool ShouldAlwaysRaiseInpcOnUserInterfaceThread();
        void ShouldAlwaysRaiseInpcOnUserInterfaceThread(bool value);
        void RaisePropertyChanged(string whichProperty);
        void RaiseAllPropertiesChanged();
        void RaisePropertyChanged(PropertyChangedEventArgs changedArgs);
        event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Names the three gallery pages: lightbox, photo and cluster.
    /// </summary>
    public enum GalleryPages
    {
        LightBox,
        Photo,
        Cluster
    }
}
