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
            get { return new List<string> { Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) }; }
        }
    }
}
