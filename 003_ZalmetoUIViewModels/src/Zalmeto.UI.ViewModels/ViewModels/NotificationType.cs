/*
 * Names the five notification kinds, from trades to new friends.
 */
using Cirrious.CrossCore;
using Zalmeto.Core.Plugins.Analytics;
using Microsoft.Win32;

namespace Zalmeto.UI.ViewModels.ViewModels
{
    public enum NotificationType
    {
        Trade
        , View
        , Match
        , Contact
        , NewFriend
    }
}
