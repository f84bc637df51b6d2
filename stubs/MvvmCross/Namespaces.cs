// Stand-in for MvvmCross 3: namespaces the project imports (Foundation helpers in CrossCore.Core; the rest are empty).
using System;

namespace Cirrious.CrossCore.Core
{
    public static class MvxDelegateExtensionMethods
    {
        public static void Raise(this EventHandler eventHandler, object sender)
        {
            if (eventHandler != null)
            {
                eventHandler(sender, EventArgs.Empty);
            }
        }
    }
}

namespace Cirrious.CrossCore.Platform
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Cirrious.CrossCore.IoC
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Cirrious.CrossCore.WeakSubscription
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Cirrious.MvvmCross.Plugins.Messenger.Messages
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Cirrious.MvvmCross.Plugins.Network.Reachability
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Cirrious.MvvmCross.UI
{
    internal static class NamespacePlaceholder
    {
    }
}
