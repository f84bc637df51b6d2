using System;

namespace Zalmeto.Core.Plugins.UpdateManager
{
    /// <summary>
    /// Data Class which represents a "new update" on the update store- ie the website or google play store.
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// Arguments are stored unchecked; the private setters make the object fixed after
        /// construction, so a null link stays null.
        /// </summary>
        public UpdateInfo(UpdateType type, string link, string message)
        {
            Type = type;
            Link = link;
            Message = message;
        }

        /// <summary>
        /// The type of this update.
        /// </summary>
        public UpdateType Type { get; private set; }

        /// <summary>
        /// The link for updating
        /// </summary>
        public string Link { get; private set; }

        /// <summary>
        /// The Message to show.
        /// </summary>
        public string Message { get; private set; }
    }
}
