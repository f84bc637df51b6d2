/*
 * A messenger payload that carries an on/off flag for the tutorial. The value can be set only by
 * the constructor.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;
using Foundation = Cirrious.CrossCore.Core;

namespace Zalmeto.Core.Repositories.Messages
{
	public class TutorialMessage : MvxMessage
	{
		public bool IsEnabled { get; private set; }

		public TutorialMessage(object sender, bool isEnabled) : base(sender)
		{
			IsEnabled = isEnabled;
		}
}
}
