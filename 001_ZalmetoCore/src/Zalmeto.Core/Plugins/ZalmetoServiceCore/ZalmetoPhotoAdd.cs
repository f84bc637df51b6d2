/*
 * Two small holders keyed by a photo pid; one also carries pathBase.
 */
namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
	public class PhotoVerify
	{
		public string pid { get; set; }
		public string pathBase { get; set; }
	}

	public class ZalmetoPhotoNew
	{
		public string pid { get; set; }
	}
}
