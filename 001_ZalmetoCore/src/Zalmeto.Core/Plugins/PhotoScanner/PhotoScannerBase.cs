/*
 * Defines the event data for a found photo, carrying the photo and a total count, and the
 * MvvmCross loader that asks the resolved plugin manager to load this plugin's platform adaptation
 * when EnsureLoaded is called.
 */
using System;
using Zalmeto.Core.Models;
using Cirrious.CrossCore.Plugins;

namespace Zalmeto.Core.Plugins.PhotoScanner
{
   public class FoundPhotoEventArg : EventArgs
    {
        public Photo Photo { get; private set; }

        public int Total { get; private set; }

        public FoundPhotoEventArg(Photo photo, int total)
        {
            Photo = photo;
            Total = total;
        }
    }

    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            var manager = Cirrious.CrossCore.Mvx.Resolve<IMvxPluginManager>();
            manager.EnsurePlatformAdaptionLoaded<PluginLoader>();
        }
    }
}
