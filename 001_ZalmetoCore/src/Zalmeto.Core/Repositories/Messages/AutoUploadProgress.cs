/*
 * A mutable pair of counters: the total number of items and how many have uploaded.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
	public class AutoUploadProgress
	{
		public int Total { get; set; }
		public int Uploaded { get; set; }
	}
}
