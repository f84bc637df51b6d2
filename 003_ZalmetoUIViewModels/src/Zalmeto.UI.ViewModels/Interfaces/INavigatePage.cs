/*
 * Contract for a page that can step back.
 */
namespace Zalmeto.UI.ViewModels.Interfaces
{
    public interface INavigatePage
    { void Back(); }
}
