/*
 * A mutable snapshot of an upload: item counts, the path now being sent, a running flag, any
 * captured error and an id.
 */
using System;
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
	public class UploadProgress
	{
		public int Total { get; set; }
		public int Uploaded { get; set; }
		public string CurrentPath { get; set; }
		public bool IsUploading { get; set; }
		public Exception Error { get; set; }
		public string ZalmetoId { get; set; }
	}
}
