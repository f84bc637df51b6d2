namespace Zalmeto.UI.ViewModels
{
    // A photo folder in the folder lists of the welcome page and the settings.
    public class FolderItem
    {
        public string Path { get; set; }

        public bool Selected { get; set; }
    }
}
