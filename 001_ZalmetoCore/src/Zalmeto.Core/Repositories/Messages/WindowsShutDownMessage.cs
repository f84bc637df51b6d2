/*
 * A messenger payload that passes on a session-end event object without a type. Subscribers must
 * cast it themselves.
 */
using System;
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
	public class WindowsShutDownMessage : MvxMessage
	{
		public object SessionEndEvent { get; private set; }

		public WindowsShutDownMessage(object sender, object EventArgs) : base(sender)
		{
			SessionEndEvent = EventArgs;
		}
	}
}
