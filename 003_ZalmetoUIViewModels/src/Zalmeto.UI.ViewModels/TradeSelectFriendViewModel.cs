/*
 * A view model for a picker dialog that gathers the people to trade with or to add. Typed text
 * from the view goes through UpdateSuggest, which fills Suggestions from the known contacts.
 * AddInvitee then moves a picked suggestion, or the typed text as a new contact, into Invitees.
 * Invitees always ends with a NewContact placeholder, so each insert goes just before it.
 * SetSubmit recomputes CanSubmit after each change to Invitees, and Submit or GoBack closes the
 * dialog through RequestCloseDialog with true or false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.UIDialogService;
using Zalmeto.Core.Repositories;

namespace Zalmeto.UI.ViewModels
{
    public class TradeSelectFriendViewModel : MvxViewModel, IDialogResultNotify
    {
        private readonly IAnalyticsService _analyticsService;
        protected readonly IContactRepository _contactRepository;
        /// <summary>
        /// Known contacts searched for suggestions; import methods replace it with a List, and
        /// AddInvitee adds newly typed valid emails to it.
        /// </summary>
        protected ICollection<Contact> _contacts;
        protected ICollection<Contact> _existContacts;
        /// <summary>
        /// Trimmed typed text kept only when it matched no contact; AddInvitee turns it into a new
        /// invitee.
        /// </summary>
        protected string _inputString;
        /// <summary>
        /// Trimmed typed text whatever it matched; RemoveInvitee2 deletes the last invitee only
        /// while this is empty.
        /// </summary>
        private string _stringinput;

        protected bool _addUser;
        public MvxViewModel Parent { get; set; }
        private bool _showImportYahooContact;
        private bool _showImportContact;
        private bool _hasSuggest;
        private bool _canSubmit;
        private MvxCommand _importContactCommand;
        private MvxCommand _importYahooContactCommand;
        private MvxCommand _goBackCommand;
        private string _newContactName = "";
        private MvxCommand _closeSuggestionCommand;
        private MvxCommand<string> _updateSuggestCommand;
        private MvxCommand<Contact> _addInviteeByKeyDownCommand;
        private MvxCommand<Contact> _addInviteeByClickCommand;
        /// <summary>
        /// While set, the next AddInvitee call does nothing but clear this flag; the finally block
        /// still resets the suggestion state.
        /// </summary>
        protected bool _isCancel;
        private bool _isSubmitting;
        private MvxCommand<Contact> _removeInviteeCommand;
        private MvxCommand _removeInviteeCommand2;
        private MvxCommand _submitCommand;
        private bool _userCanInputNewName = true;

        public event EventHandler<DialogResultEventArgs> RequestCloseDialog;

        public TradeSelectFriendViewModel(IContactRepository contactRepository, IAnalyticsService analysts)
        {
            _contactRepository = contactRepository;

            Invitees = new ObservableCollection<Contact>();
            Suggestions = new ObservableCollection<Contact>();
            _analyticsService = analysts;
        }


        public string Title { get; set; }

        public void Init(ICollection<Contact> contacts, Trade trade, bool addUser)
        {
            _contacts = contacts;
            _addUser = addUser;
            // addUser selects both this wording and the rule in SetSubmit that needs at least one
            // real invitee.
            Title = addUser ? "Step 2 - Who do you want to trade with?" : "Enter the names or email address people you want to add";
            // Created empty here, so the loop below adds nothing when Init runs.
            _existContacts = new Collection<Contact>();
            // Import buttons are shown only for providers whose contacts have not been imported
            // yet.
            ShowImportContact = !_contactRepository.IsImportedByContactProvider(ContactProvider.Desktop);
            ShowImportYahooContact = !_contactRepository.IsImportedByContactProvider(ContactProvider.Yahoo);
            NewContact = new NewContact();

            foreach (var c in _existContacts)
            {
                Invitees.Add(ExistContact.FromContact(c));
            }

            // The placeholder goes last; later inserts use Count - 1 so it stays at the end.
            Invitees.Add(NewContact);
            SetSubmit();
        }

        public NewContact NewContact { get; protected set; }

        public string NewContactName
        {
            get { return _newContactName; }
            set
            {
                _newContactName = value;
                RaisePropertyChanged(() => NewContactName);
            }
        }

        public ObservableCollection<Contact> Invitees { get; private set; }

        public ObservableCollection<Contact> Suggestions { get; private set; }

        public bool UserCanInputNewName
        {
            get { return _userCanInputNewName; }
            set
            {
                // Raises change only on a real change, so RemoveInvitee's false-then-true toggle
                // produces two notifications.
                if (value != _userCanInputNewName)
                {
                    _userCanInputNewName = value;
                    RaisePropertyChanged(() => UserCanInputNewName);
                }
            }
        }

        public bool ShowImportYahooContact
        {
            get { return _showImportYahooContact; }
            set
            {
                if (value != _showImportYahooContact)
                {
                    _showImportYahooContact = value;
                    RaisePropertyChanged(() => ShowImportYahooContact);
                    RaisePropertyChanged(() => ShowSuggestList);
                }
            }

        }

        public bool ShowImportContact
        {
            get { return _showImportContact; }
            set
            {
                if (value != _showImportContact)
                {
                    _showImportContact = value;
                    RaisePropertyChanged(() => ShowImportContact);
                    RaisePropertyChanged(() => ShowSuggestList);
                }
            }
        }


        /// <summary>
        /// Always true; the import setters still raise change for it so bindings re-read it.
        /// </summary>
        public bool ShowSuggestList
        {
            get { return true; }
        }

        public bool HasSuggest
        {
            get { return _hasSuggest; }
            set
            {
                if (value != _hasSuggest)
                {
                    _hasSuggest = value;
                    RaisePropertyChanged(() => HasSuggest);
                }
            }
        }

        public bool CanSubmit
        {
            get { return _canSubmit; }
            set
            {
                if (value != _canSubmit)
                {
                    _canSubmit = value;
                    RaisePropertyChanged(() => CanSubmit);
                }
            }
        }

        public ICommand ImportContactCommand
        {
            get
            {
                _importContactCommand = _importContactCommand ?? new MvxCommand(ImportContact);
                return _importContactCommand;
            }
        }

        private void ImportContact()
        {
            // Union drops exact duplicates, then Distinct collapses contacts whose Email differs
            // only in case, keeping the first one met, so existing contacts win over imported
            // ones. ToList gives a list that AddInvitee can Add to.
            _contacts = _contacts.Union(_contactRepository.ImportContactsByType(ContactProvider.Desktop)).Distinct(new EqualContactCompare()).ToList();
            ShowImportContact = !_contactRepository.IsImportedByContactProvider(ContactProvider.Desktop);
        }

        /// <summary>
        /// Treats contacts as equal when their Email matches ignoring case; the hash uses the same
        /// case-insensitive comparer so Distinct groups them consistently.
        /// </summary>
        private class EqualContactCompare : IEqualityComparer<Contact>
        {
            #region IEqualityComparer<Contact> Members

            public bool Equals(Contact x, Contact y)
            {
                return String.Compare(x.Email, y.Email, StringComparison.OrdinalIgnoreCase) == 0;
            }

            public int GetHashCode(Contact obj)
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Email);
            }

            #endregion
        }

        public ICommand ImportYahooContactCommand
        {
            get
            {
                _importYahooContactCommand = _importYahooContactCommand ?? new MvxCommand(ImportYahooContact);
                return _importYahooContactCommand;
            }
        }

        private void ImportYahooContact()
        {
            _contacts = _contacts.Union(_contactRepository.ImportContactsByType(ContactProvider.Yahoo)).Distinct(new EqualContactCompare()).ToList();
            ShowImportYahooContact = !_contactRepository.IsImportedByContactProvider(ContactProvider.Yahoo);
        }

        public ICommand GoBackCommand
        {
            get
            {
                _goBackCommand = _goBackCommand ?? new MvxCommand(GoBack);
                return _goBackCommand;
            }
        }

        private void GoBack()
        {
            ((IGaAnalyticsService)_analyticsService).SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Trades/Trade/Step-2/Back[Event]");

            if (RequestCloseDialog != null)
                RequestCloseDialog(this, new DialogResultEventArgs(false));
        }

        public ICommand CloseSuggestCommand
        {
            get
            {
                _closeSuggestionCommand = _closeSuggestionCommand ?? new MvxCommand(() => HasSuggest = false);
                return _closeSuggestionCommand;
            }
        }

        public ICommand UpdateSuggestCommand
        {
            get
            {

                _updateSuggestCommand = _updateSuggestCommand ?? new MvxCommand<string>(UpdateSuggest, CanUpdateSuggest);
                return _updateSuggestCommand;
            }
        }

        private bool CanUpdateSuggest(string param)
        {
            // Stops suggestion updates while AddInvitee is running, so its clearing of Suggestions
            // is not overwritten.
            return !_isSubmitting;
        }

        private void UpdateSuggest(string input)
        {
            Suggestions.Clear();
            // After an invalid entry or a removal leaves this false, the next input is discarded
            // and the flag is restored, so the view starts from an empty suggestion list.
            if (!UserCanInputNewName)
            {
                input = String.Empty;
                UserCanInputNewName = true;
            }

            if (!String.IsNullOrEmpty(input))
            {
                input = input.Trim();
                // Case-insensitive substring match on email or name, ordered by email. The query
                // is deferred and runs again for the Any() call below.
                var existOnes = _contacts.Where(c => c.Email.ToLower().Contains(input.ToLower()) || c.Name.ToLower().Contains(input.ToLower())).OrderBy(c => c.Email);
                foreach (var e in existOnes)
                {
                    var suggestedContact = SuggestedContact.FromContact(e);
                    suggestedContact.DisplayName = e.Name;
                    suggestedContact.DisplayEmail = e.Email;

                    Suggestions.Add(suggestedContact);
                    // Caps the list at 8 suggestions even when more contacts match.
                    if (Suggestions.Count() >= 8)
                        break;
                }

                _stringinput = input.Trim();
                _inputString = !existOnes.Any() ? input.Trim() : string.Empty;
                
                // Enables submit early for a well-formed unmatched email, unless an invalid
                // invitee is already listed.
                if (IsEmailSyntaxValid(_inputString.ToLower()) && !Invitees.OfType<InvalidContact>().Any())
                    CanSubmit = true;
            }
            else
                _stringinput = _inputString = String.Empty;

            // The suggestion popup shows only while there is at least one match.
            HasSuggest = Suggestions.Count > 0;
        }

        public ICommand AddInviteeByKeyDownCommand
        {
            get
            {
                _addInviteeByKeyDownCommand = _addInviteeByKeyDownCommand ?? new MvxCommand<Contact>(AddInviteeByKeyDown);
                return _addInviteeByKeyDownCommand;
            }
        }

        private void AddInviteeByKeyDown(Contact contact)
        {
            AddInvitee(contact, false);
        }

        public ICommand AddInviteeByClickCommand
        {
            get
            {
                _addInviteeByClickCommand = _addInviteeByClickCommand ?? new MvxCommand<Contact>(AddInviteeByClick);
                return _addInviteeByClickCommand;
            }
        }

        private void AddInviteeByClick(Contact contact)
        {
            AddInvitee(contact, true);
        }

        private void AddInvitee(Contact contact, bool mouseClick)
        {           
            try
            {
                if (_isCancel)
                {
                    _isCancel = false;
                    return;
                }
            
                // Blocks UpdateSuggest until the finally block clears this.
                _isSubmitting = true;
                _stringinput = String.Empty;
                // Runs before Suggestions is cleared, because the event it chooses depends on
                // whether suggestions exist.
                fireGA(mouseClick);
                if (Suggestions != null && Suggestions.Any())
                {
                    NewContactName = "";
                    // A null contact, as Submit passes, means the first suggestion is taken.
                    Invitees.Insert(Invitees.Count - 1, contact ?? Suggestions.First());
                    SetSubmit();
                    UserCanInputNewName = true;
                    // Overridden by the SetSubmit call in the finally block.
                    CanSubmit = false;
                }
                else if (Suggestions != null && !Suggestions.Any())
                {
                    // With no suggestion and no unmatched text there is nothing to add.
                    if (String.IsNullOrEmpty(_inputString))
                    {
                        UserCanInputNewName = true;
                        return;
                    }

                    bool isValid = IsEmailSyntaxValid(_inputString.ToLower());
                    UserCanInputNewName = false;
                    Contact newContact;

                    if (isValid)
                    {
                        newContact = new Contact
                        {
                            Email = _inputString,
                            Name = _inputString,
                            Provider = ContactProvider.Multiple,
                            Type = ContactType.Email
                        };
                        // Saved to the repository and to _contacts so later searches suggest it.
                        _contactRepository.SaveContact2DB(newContact);
                        _contacts.Add(newContact);

                        UserCanInputNewName = true;
                        _inputString = String.Empty;
                    }
                    else
                    {
                        // Text that fails the email check is still listed, as an InvalidContact,
                        // which keeps CanSubmit false until it is removed.
                        newContact = new InvalidContact
                        {
                            Email = _inputString,
                            Name = _inputString,
                            Provider = ContactProvider.Multiple,
                            Type = ContactType.Email
                        };

                        // Left false so the next UpdateSuggest discards the leftover input.
                        UserCanInputNewName = false;
                        _inputString = String.Empty;
                    }

                    NewContactName = "";
                    Invitees.Insert(Invitees.Count - 1, newContact);
                }
            }
            finally
            {
                // Runs on every exit, including the early returns, so the suggestion state and the
                // submitting flag are always reset.
                SetSubmit();
                Suggestions.Clear();
                HasSuggest = false;
                _isSubmitting = false;
            }
        }

        /// <summary>
        /// Virtual so subclasses can report different events. It chooses by whether suggestions
        /// exist, whether they came from a click or a key press, and whether unmatched text was
        /// typed.
        /// </summary>
        public virtual void fireGA(bool mouseClick)
        {
            if (Suggestions != null && Suggestions.Any())
            {
                if (mouseClick)
                {
                    _analyticsService.FirePageAction("Share/Click-Name-To-Invite[Event]");
                }
                else
                {
                    _analyticsService.FirePageAction("Share/Enter-Existing-Name-To-Invite[Event]");
                }
            }
            if (String.IsNullOrEmpty(_inputString))
            {
            }
            else if (Suggestions != null && !Suggestions.Any())
            {
                _analyticsService.FirePageAction("Share/Enter-Name-To-Invite[Event]");
            }
        }

        private bool IsEmailSyntaxValid(String emailToValidate)
        {
            if (emailToValidate == null)
                return false;

            // Accepts either a quoted local part or a dot-separated one that starts and ends with
            // a letter or digit. The domain is either a bracketed IPv4 address or labels ending in
            // a 2 to 24 character alphanumeric top-level part.
            return Regex.IsMatch(emailToValidate.ToLower(),
                                 @"^(?(\"")(\""[^\""]+?\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                                 @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,24}))$");
        }

        public ICommand RemoveInviteeCommand
        {
            get
            {
                _removeInviteeCommand = _removeInviteeCommand ?? new MvxCommand<Contact>(RemoveInvitee);
                return _removeInviteeCommand;
            }
        }

        private void RemoveInvitee(Contact contact)
        {
            _analyticsService.FirePageAction("Share/Click-X-To-Remove[Event]");
            // Flips the flag false and back to true around the removal, so observers get both
            // notifications.
            UserCanInputNewName = false;
            Invitees.Remove(contact);
            UserCanInputNewName = true;
            SetSubmit();
        }

        public ICommand RemoveInviteeCommand2
        {
            get
            {
                _removeInviteeCommand2 = _removeInviteeCommand2 ?? new MvxCommand(RemoveInvitee2);
                return _removeInviteeCommand2;
            }
        }

        private void RemoveInvitee2()
        {
            UserCanInputNewName = false;
            // Needs at least one entry besides the placeholder; Count - 2 is the last real
            // invitee, just before NewContact.
            if ((Invitees.Count - 2) >= 0)
            {
                // Deletes only when the input box is empty, so editing text in the box does not
                // remove invitees.
                if (String.IsNullOrEmpty(_stringinput))
                {
                    Invitees.RemoveAt(Invitees.Count - 2);
                }
                UserCanInputNewName = true;
                SetSubmit();
            }
            else
            {
                UserCanInputNewName = true;
            }
        }

        public ICommand SubmitCommand
        {
            get
            {
                _submitCommand = _submitCommand ?? new MvxCommand(Submit);
                return _submitCommand;
            }
        }

        private void Submit()
        {
            ((IGaAnalyticsService)_analyticsService).SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Trades/Trade/Step-2/Finish[Event]");
            // Commits pending input first: the first suggestion if any, otherwise the typed text
            // when it is not empty.
            AddInvitee(null, false);
            // The placeholder is dropped so the listener reads only real invitees from Invitees.
            Invitees.Remove(NewContact);

            // Removes one leading entry per element of _existContacts, matching the pre-filled
            // entries Init adds in front.
            for (int i = 0; i < _existContacts.Count; i++)
                Invitees.RemoveAt(0);

            if (RequestCloseDialog != null)
                RequestCloseDialog(this, new DialogResultEventArgs(true));
        }

        protected void SetSubmit()
        {
            // Any invalid entry disables submit, whatever the mode.
            foreach (var c in Invitees)
            {
                if (c is InvalidContact)
                {
                    CanSubmit = false;
                    return;
                }
            }

            if (_addUser)
            {
                var count = Invitees.Count();
                // In add-user mode a count of 1 means only the placeholder is left. For example,
                // [alice, NewContact] gives 2, so submit is enabled.
                if (count == 1)
                    CanSubmit = false;
                else
                    CanSubmit = true;
            }
            else
            {
                CanSubmit = true;
            }
        }
    }
}
