/*
 * A messenger payload that tells subscribers whether to switch to a modal view. The flag is set
 * only at construction.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Foundation = Cirrious.CrossCore.Core;

namespace Zalmeto.Core.Repositories.Messages
{
	public class SwitchtoModalMessage : MvxMessage
	{
		public bool ModalView { get; private set; }

		public SwitchtoModalMessage(object sender, bool isModalPopup) : base(sender)
		{
			ModalView = isModalPopup;
		}
	}
}
