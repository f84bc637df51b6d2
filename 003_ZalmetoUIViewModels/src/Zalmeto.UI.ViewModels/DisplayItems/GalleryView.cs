/*
 * Lists the three gallery tabs: calendar, exchange and albums.
 */
namespace Zalmeto.UI.ViewModels
{
    public enum GalleryView
    {
        Calendar, Exchange,Albums
    }

 
    
}
