/*
 * Row view model for one received invite request, keyed by Email and InviteType and tracked
 * through State. Accepting calls the repository at once and, on success, marks the row Accepted
 * and saves the sender as a local contact. Ignoring and undoing only change State locally, and
 * SaveRequestStatus later pushes the current State to the repository, falling back to Pending when
 * that fails. State and the other properties raise no notifications themselves, so each path ends
 * with RaiseAllPropertiesChanged.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Plugins.Logging;
using Zalmeto.Core.Repositories;
using System;
using System.Windows.Input;

namespace Zalmeto.UI.ViewModels.DisplayItems
{
    public class DisplayReceivedContacts : MvxNotifyPropertyChanged
    {
        private MvxCommand _acceptRequestCommand;
        private MvxCommand _ignoreRequestCommand;
        private MvxCommand _undoRequestCommand;
        private IContactRepository _contactRepository;
        private IAnalyticsService _analyticsService;
        private readonly ILogger _logger;

        public string Email { get; set; }
        public string Name { get; set; }
        public string InviteType { get; set; }

        public InviteContactStatus State { get; set; }

        public DisplayReceivedContacts()
        {
            _contactRepository = Cirrious.CrossCore.Mvx.Resolve<IContactRepository>();
            _analyticsService = Cirrious.CrossCore.Mvx.Resolve<IAnalyticsService>();
            _logger = Cirrious.CrossCore.Mvx.Resolve<ILogger>();
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or see its errors; all exceptions are
        /// caught here.
        /// </summary>
        public async void SaveRequestStatus()
        {
            try
            {
                bool result = false;
                // Only Ignored and Accepted are sent. Any other State leaves result false and is
                // reset to Pending, so a Pending row simply stays Pending.
                if (State == InviteContactStatus.Ignored)
                {
                    result = await _contactRepository.IgnoreInviteAsync(Email, InviteType);
                }
                else if (State == InviteContactStatus.Accepted)
                {
                    result = await _contactRepository.AcceptInviteAsync(Email, InviteType);
                }

                //if sync failed - revert back to original
                if (!result)
                    State = InviteContactStatus.Pending;

                RaiseAllPropertiesChanged();
            }
            catch (Exception ex)
            {
                _logger.Error("DownloadFile Exception : " + ex);
                // An exception takes the same revert path as a false result, so the row shows
                // Pending again.
                State = InviteContactStatus.Pending;
                RaiseAllPropertiesChanged();
            }
        }

        public ICommand AcceptRequestCommand
        {
            get
            {
                _acceptRequestCommand = _acceptRequestCommand ?? new MvxCommand(AcceptRequest);
                return _acceptRequestCommand;
            }
        }

        private async void AcceptRequest()
        {
            try
            {
                _analyticsService.FirePageAction("Received-Requests/Accept[Event]");

                // Unlike ignore, acceptance is sent right away. A false result leaves State as it
                // was and saves no contact.
                var result = await _contactRepository.AcceptInviteAsync(Email, InviteType);
                if (result)
                {
                    State = InviteContactStatus.Accepted;

                    //insert to contact list
                    var contact = new Contact()
                    {
                        Email = Email,
                        Name = Name,
                        Provider = ContactProvider.Others,
                        Type = ContactType.Invitee
                    };
                    // The new contact is stored with provider Others and type Invitee, using the
                    // request's Email and Name.
                    _contactRepository.SaveContact2DB(contact);
                }
                RaiseAllPropertiesChanged();
            }
            catch (Exception ex)
            {
                _logger.Error("DownloadFile Exception : " + ex);
            }
        }

        public ICommand IgnoreRequestCommand
        {
            get
            {
                _ignoreRequestCommand = _ignoreRequestCommand ?? new MvxCommand(IgnoreRequest);
                return _ignoreRequestCommand;
            }
        }
        private void IgnoreRequest()
        {
            try
            {
                _analyticsService.FirePageAction("Received-Requests/Ignore[Event]");
                // Local only; the repository learns of it when SaveRequestStatus runs with this
                // State.
                State = InviteContactStatus.Ignored;
                RaiseAllPropertiesChanged();
            }
            catch (Exception ex)
            {
                _logger.Error("DownloadFile Exception : " + ex);
            }
        }

        public ICommand UndoRequestCommand
        {
            get
            {
                _undoRequestCommand = _undoRequestCommand ?? new MvxCommand(UndoRequest);
                return _undoRequestCommand;
            }
        }

        private void UndoRequest()
        {
            try
            {
                _analyticsService.FirePageAction("Received-Requests/Undo-Ignore[Event]");
                // Returns the row to Pending locally, a State that SaveRequestStatus does not
                // send.
                State = InviteContactStatus.Pending;
                RaiseAllPropertiesChanged();
            }
            catch (Exception ex)
            {
                _logger.Error("DownloadFile Exception : " + ex);
            }
        }

    }
}
