/*
 * Event arguments that carry no data beyond EventArgs itself.
 */
using System;

namespace Zalmeto.UI.ViewModels
{
    public class InteractionRequestedEventArgs : EventArgs
    {
    }
}
