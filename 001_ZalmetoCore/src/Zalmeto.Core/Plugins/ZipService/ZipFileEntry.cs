namespace Zalmeto.Core.Plugins.ZipService
{
    /// <summary>
    /// This is a really simple class which defines the map between a file (a physical path) 
    /// and how it will appear inside zip IF that item is saved inside a zip file.
    /// </summary>
    /// <example>
    /// var entry = new ZipFileEntry
    ///             {
    ///                  File = original_location,
    ///                  ZipAs = zip_name
    ///             };
    /// 
    /// NOTE: The file location is expected to exist. We don't check it.
    /// </example>
    public class ZipFileEntry
    {
        /// <summary>
        /// This is the location on disk where the file exists.
        /// </summary>
        public string File { get; set; }

        /// <summary>
        /// This is the name that the file should be given inside the zip archive.
        /// </summary>
        public string ZipAs { get; set; }

    }
}
