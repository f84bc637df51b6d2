/*
 * Exposes a Photo's values to a selectable display item. Most properties pass straight through to
 * the photo, and Title repeats Name. Two values are derived: a date string with an abbreviated
 * month and a 12-hour clock with AM/PM, and a storage state worked out from the photo's ids.
 */
using System;
using Zalmeto.Core.Models;

namespace Zalmeto.UI.ViewModels
{
    public class SelectablePhoto : SelectableDisplayItem
    {
        public SelectablePhoto(Photo photo)
        {
            Photo = photo;
        }

        public Photo Photo { get; private set; }

        public string FullPath { get { return Photo.FullPath; } }

        public string Name { get { return Photo.Name; } }

        public string Title { get { return Photo.Name; } }

        public int RotateAngle { get { return Photo.RotateAngle; } }

        public string TakenDateString { get
        {
            return Photo.TakenDate.ToString("MMM dd, yyyy h:mm tt");
        } }

        public StorageState StorageState
        {
            get
            {
                // No ZalmetoId gives Local. A DeviceId equal to the string form of Guid.Empty
                // gives Online. Anything else gives Both.
                if (string.IsNullOrEmpty(Photo.ZalmetoId))
                    return StorageState.Local;
                if (Photo.DeviceId == Guid.Empty.ToString())
                    return StorageState.Online;
                return StorageState.Both;
            }
        }
    }
}
