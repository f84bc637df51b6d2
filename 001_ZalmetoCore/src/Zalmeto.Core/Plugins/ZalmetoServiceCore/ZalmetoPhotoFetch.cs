/*
 * zalmetoPhotosInPeriod wraps a collection of zalmetoPhotoIdWithDate entries; each entry's
 * dateTaken is a string, not a parsed date.
 */
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
public class zalmetoPhotosInPeriod
{
	public ICollection<zalmetoPhotoIdWithDate> photos { get; set; }
}

public class zalmetoPhotoIdWithDate
{
	public string pid { get; set; }
	public string dateTaken { get; set; }
	public string title { get; set; }
	public string filenameOriginal { get; set; }
}



}
