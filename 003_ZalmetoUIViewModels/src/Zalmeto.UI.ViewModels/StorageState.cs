/*
 * Says where an item is stored: locally, online, or both.
 */
namespace Zalmeto.UI.ViewModels
{
	public enum StorageState
	{
		Local,
		Online,
		Both
	}

}
