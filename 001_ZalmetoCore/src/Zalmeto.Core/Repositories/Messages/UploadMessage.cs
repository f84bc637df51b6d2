/*
 * Reports upload state to subscribers in one of two ways. The progress constructor sets the state
 * to Uploading. The state-only constructor leaves progress null, even when Uploading is passed, so
 * readers must null-check it.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
	public class UploadMessage : MvxMessage
	{

		public UploadMessage(object sender, UploadProgress status):base(sender)
		{
			UploadState = UploadState.Uploading;
			UploadProgress = status;
		}

		public UploadMessage(object sender, UploadState state): base(sender)
		{
			UploadState = state;
			UploadProgress = null;
		}

		public UploadState UploadState { get; private set; }

		public UploadProgress UploadProgress { get; private set; }
	}
}
