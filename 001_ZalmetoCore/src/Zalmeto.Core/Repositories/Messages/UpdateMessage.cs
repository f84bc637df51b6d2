/*
 * A messenger payload that carries an UpdateInfo. Its property keeps a public setter, so it can
 * change after construction.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Plugins.UpdateManager;

namespace Zalmeto.Core.Repositories.Messages
{
	public class UpdateMessage : MvxMessage
	{
		public UpdateInfo UpdateInfo { get; set; }

		public UpdateMessage(object sender, UpdateInfo info) : base(sender)
		{
			UpdateInfo = info;
		}
	}
}
