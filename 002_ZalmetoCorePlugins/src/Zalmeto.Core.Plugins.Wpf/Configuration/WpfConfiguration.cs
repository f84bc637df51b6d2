/*
 * Desktop configuration whose default photo folder is the user's Pictures folder, used whenever no
 * search folders are stored.
 */
using System;
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.File;
using Zalmeto.Core.Plugins.Configuration;

namespace Zalmeto.Core.Plugins.Wpf.Configuration
{
    public class WpfConfiguration : ConfigurationBase
    {
        public WpfConfiguration(IMvxFileStore store, string appDataPath, string programPath)
            : base(store, appDataPath, programPath)
        {
        }

        public override ICollection<string> DefaultPhotoSearchPaths
        {
            // A new list on each call, so a caller changing it leaves the settings untouched.
            get { return new List<string> { Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) }; }
        }

        // Until the user picks folders, the photos are searched for in the default folders.
        public override ICollection<string> PhotoSearchPaths
        {
            get
            {
                var paths = base.PhotoSearchPaths;
                // The fallback is not saved: while nothing is stored, the setting stays empty and
                // the setter writes only what it is given.
                return paths.Count > 0 ? paths : DefaultPhotoSearchPaths;
            }
            set { base.PhotoSearchPaths = value; }
        }
    }
}
