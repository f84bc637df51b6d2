/*
 * Exposes an event that is raised when an interaction is requested.
 */
using System;


namespace Zalmeto.UI.ViewModels
{
	public interface IInteractionRequest
	{
		event EventHandler<InteractionRequestedEventArgs> Raised;
	}
}
