/*
 * Plain holder pairing a category name with its value, both strings.
 */
namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
	public class ZalmetoCategory
	{
    	public string CategoryName { get; set; }
    	public string CategoryValue { get; set; }
	}
}
