/*
 * Internal contract for types that can show a tutorial.
 */
namespace Zalmeto.UI.ViewModels.Interfaces
{
    interface IHelp
    {
        void ShowTutorial();
    }
}
