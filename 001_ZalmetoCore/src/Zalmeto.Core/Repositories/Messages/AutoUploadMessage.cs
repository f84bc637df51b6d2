/*
 * Carries an auto-upload state and its progress counts through the MvvmCross messenger. Both
 * values are set only by the constructor.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
	public class AutoUploadMessage : MvxMessage
	{

		public AutoUploadMessage(object sender, UploadState state, AutoUploadProgress status):base(sender)
		{
			UploadState = state;
			UploadProgress = status;
		}

		public UploadState UploadState { get; private set; }

		public AutoUploadProgress UploadProgress { get; private set; }
	}
}
