/*
 * Names the four kinds of view a collect screen can show.
 */
namespace Zalmeto.UI.ViewModels
{
   public enum CurrentCollectViewType
    {
        Trade,
        ExPhotoGallery,
        PhotoGallery,
        LightBox
    }
}
