/*
 * Adds nothing to Contact; only its type sets these contacts apart.
 */
using Zalmeto.Core.Models;

namespace Zalmeto.UI.ViewModels
{
    public class NewContact:Contact
    {
    }
}
