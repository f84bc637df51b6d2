// Stand-in for MvvmCross 3 (Cirrious.CrossCore.Plugins): plugin loaders mapped to platform plugins.
using System;
using System.Collections.Generic;

namespace Cirrious.CrossCore.Plugins
{
    public interface IMvxPlugin
    {
        void Load();
    }

    public interface IMvxPluginLoader
    {
        void EnsureLoaded();
    }

    public interface IMvxPluginManager
    {
        void EnsurePlatformAdaptionLoaded<T>() where T : IMvxPluginLoader;
    }

    public class MvxPluginManager : IMvxPluginManager
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, Type> _platformPlugins = new Dictionary<Type, Type>();
        private readonly HashSet<Type> _loaded = new HashSet<Type>();

        public void AddPlatformPlugin<TLoader, TPlugin>()
            where TLoader : IMvxPluginLoader
            where TPlugin : IMvxPlugin, new()
        {
            lock (_lock)
            {
                _platformPlugins[typeof(TLoader)] = typeof(TPlugin);
            }
        }

        // Creates and loads the plugin mapped to the loader, once.
        public void EnsurePlatformAdaptionLoaded<T>() where T : IMvxPluginLoader
        {
            lock (_lock)
            {
                if (_loaded.Contains(typeof(T)))
                {
                    return;
                }
                Type pluginType;
                // In this stub, plugins come only from AddPlatformPlugin mappings, whereas
                // MvvmCross finds the platform plugin assembly for a loader itself.
                if (!_platformPlugins.TryGetValue(typeof(T), out pluginType))
                {
                    throw new InvalidOperationException(string.Format("Mvx: no platform plugin mapped for {0}", typeof(T).FullName));
                }
                ((IMvxPlugin)Activator.CreateInstance(pluginType)).Load();
                _loaded.Add(typeof(T));
            }
        }
    }
}
