/*
 * Row view models for contacts that can be invited. InviteCommand packs MyContact into
 * InviteEventArgs and raises OnInvite. A handler reports success by setting IsInvited on the args,
 * which the row copies back and announces. The Facebook subclass adds four tag thumbnails, a
 * capped tag count and a reminder command that raises OnSendReminder the same way.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Logging;
using Zalmeto.Core.Repositories;
using System;
using System.Windows.Input;

namespace Zalmeto.UI.ViewModels.DisplayItems
{
    public class DisplayContactToInvite : MvxNotifyPropertyChanged
    {
        public event EventHandler<InviteEventArgs> OnInvite;

        private IContactRepository _contactRepository;
        private readonly ILogger _logger;
        private MvxCommand _inviteCommand;

        public Contact MyContact
        {
            get;
            set;
        }

        /// <summary>
        /// Resolves the repository and logger from the MvvmCross IoC container, so both must be
        /// registered before any row is built.
        /// </summary>
        public DisplayContactToInvite()
        {
            _contactRepository = Cirrious.CrossCore.Mvx.Resolve<IContactRepository>();
            _logger = Cirrious.CrossCore.Mvx.Resolve<ILogger>();
        }

        public bool IsInvited
        {
            get;
            set;
        }

        public ICommand InviteCommand
        {
            get
            {
                // Built on first access and reused. The command can run only while IsInvited is
                // false, as checked through its CanExecute.
                _inviteCommand = _inviteCommand ?? new MvxCommand(InvitePerson, () => !IsInvited);
                return _inviteCommand;
            }
        }

        private void InvitePerson()
        {
            InviteEventArgs eventArgs = new InviteEventArgs();
            eventArgs.ContactToInvite = MyContact;

            // With no subscriber IsInvited keeps its value, yet the change notification below
            // still fires.
            if (OnInvite != null)
            {
                OnInvite(this, eventArgs);
                // The handler decides the outcome: leaving eventArgs.IsInvited false keeps the row
                // invitable.
                IsInvited = eventArgs.IsInvited;
            }
            RaisePropertyChanged(() => IsInvited);
        }

        public class InviteEventArgs : EventArgs
        {
            public bool IsInvited { get; set; }
            public Contact ContactToInvite { get; set; }
        }
    }

    public class DisplayFBContactToInvite : DisplayContactToInvite
    {
        public event EventHandler<InviteEventArgs> OnSendReminder;

        private MvxCommand _sendReminderCommand;
        int _tagcount = 0;
        System.Collections.ObjectModel.ObservableCollection<string> _tagThumbnailPhotos = new System.Collections.ObjectModel.ObservableCollection<string>();
        public DisplayFBContactToInvite()
        {
            // Four placeholder entries are seeded so AddTagedPhotos can overwrite them by index
            // without growing the collection.
            for (int i = 0; i < 4; i++) _tagThumbnailPhotos.Add("DefaultTagThumbnail");
        }
        public int TagCount
        {
            get {
                // Caps the shown count at 99, so a stored 150 reads as 99.
                return _tagcount > 99 ? 99:_tagcount;
            }
            set { _tagcount = value; }
        }

       
        /// <summary>
        /// Overwrites at most the first four thumbnails in order and records the full input count.
        /// For example, 6 URLs fill slots 0-3 and set TagCount to 6, while 2 URLs replace slots 0-1
        /// and leave slots 2-3 as they were. A null argument changes nothing.
        /// </summary>
        public void AddTagedPhotos(System.Collections.Generic.ICollection<string> photosUrls)
        {
            int i = 0;
            if (photosUrls != null)
            {
                foreach (string photoUrl in photosUrls)
                {
                    _tagThumbnailPhotos[i++] = photoUrl;
                    //only add 4 photos
                    if (i > 3)
                    {
                        break;
                    }

                }
                TagCount = photosUrls.Count;    
            }

            
        }

        public System.Collections.ObjectModel.ObservableCollection<string> TagThumbnailPhotos
        {
            get
            {
                return _tagThumbnailPhotos;
            }
        }

        public ICommand SendReminderCommand
        {
            get
            {
                _sendReminderCommand = _sendReminderCommand ?? new MvxCommand(SendReminder);
                return _sendReminderCommand;
            }
        }

        private void SendReminder()
        {
            InviteEventArgs eventArgs = new InviteEventArgs();
            eventArgs.ContactToInvite = MyContact;

            if (OnSendReminder != null)
            {
                OnSendReminder(this, eventArgs);
            }
            RaisePropertyChanged(() => IsInvited);
        }
    }
}
