/*
 * Backs a screen that lists trades as DisplayTradeBase items and turns user commands on single
 * trade lines into state changes, saves and queued background work. Messenger subscriptions keep
 * the data current: a TradeMessage replaces or adds a trade at the top of the list, and a people
 * message caches contacts. TradeLineAction routes each command by line state to accepting (photo
 * dialog, upload, then report), collecting (loading a person's photos and opening an exchange
 * through the navigator), viewing in a browser, or a reminder popup. Uploads and reports run
 * through the execution manager as two chained items that share one cancellation token.
 * InitDisplayTrades must run before the list-editing methods, and SetNavigator before Collect or
 * ShowTutorial can do anything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.ExecutionManager;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Plugins.UIDialogService;
using Zalmeto.Core.Plugins.Wpf.ExecutionManager;
using Zalmeto.Core.Repositories.Messages;
using Zalmeto.UI.ViewModels.Interfaces;
using Zalmeto.Core.Plugins.Configuration;

namespace Zalmeto.UI.ViewModels
{
    /// <summary>
    /// View model for the trade collection screen; it also exposes a tutorial entry point through
    /// IHelp.
    /// </summary>
    public class CollectTradeViewModel : MvxViewModel, IHelp
    {
        /// <summary>
        /// Stays null until InitDisplayTrades runs, and Invalidate sets it back to null.
        /// </summary>
        private ObservableCollection<DisplayTradeBase> _clusters;

        private readonly ITradeRepository _tradeRepository;
        private readonly IUploadRepository _uploadRepository;
        private readonly IPhotoRepository _photoRepository;
        private readonly IUiDialogService _dialogService;
        private readonly IContactRepository _contactRepository;
        private readonly IAnalyticsService _analyticsService;
        private readonly IExecutionManager _executionManager;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// The tokens are kept in fields because an MvvmCross messenger subscription lasts only
        /// while its token is still referenced.
        /// </summary>
        private MvxSubscriptionToken _token;
        private MvxSubscriptionToken _tokenListPeople;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// Set by SetNavigator. Collect and ShowTutorial do nothing unless this object also
        /// implements INavigatable, INavigatableEx or IHelp.
        /// </summary>
        private MvxViewModel _navigator;
        private MvxCommand<DisplayTradeLine> _closeTradeLineCommand;
        private MvxCommand<DisplayTradeLine> _ignoreSuggestCommand;
        private MvxCommand<DisplayTradeLine> _tradeLineActionCommand;
        private MvxCommand<DisplayTradeLine> _addMorePhotoCommand;
        private MvxCommand<DisplayTrade> _inviteMorePeopleCommand;
        private MvxCommand _loadedCommand;
        private MvxCommand _unloadedCommand;
        private ICollection<ShareFriend> _allContacts = null;

        public CollectTradeViewModel(IMvxMessenger messenger,
            IContactRepository contact, IUiDialogService dialog,
            IUploadRepository upload, ITradeRepository trade, IPhotoRepository photo, IAnalyticsService analysts, IExecutionManager executionManager,IConfiguration configuration)
        {
            _messenger = messenger;
            _tradeRepository = trade;
            _uploadRepository = upload;
            _photoRepository = photo;
            _dialogService = dialog;
            _contactRepository = contact;
            _analyticsService = analysts;
            _executionManager = executionManager;
            // TradeMessage is delivered on the main thread because its handler edits the bound
            // ObservableCollection. The people message only assigns a field, so it uses the
            // default thread.
            _token = messenger.SubscribeOnMainThread<TradeMessage>(OnTradeMessage);
            _tokenListPeople = messenger.Subscribe<GetAllPeopleClusterRawMessage>(OnGetAllPeopleClusterMessage);
            _configuration = configuration;
            InitializeHeader();
            EducationMsgViewModel = Mvx.Resolve<EducationTutorialViewModel>();
            EducationMsgViewModel.IsTrade = true;
        }

        private void OnGetAllPeopleClusterMessage(GetAllPeopleClusterRawMessage message)
        {
            _allContacts = message.Clusters;
        }

        public void SetNavigator(MvxViewModel navigator)
        {
            _navigator = navigator;
        }

        /// <summary>
        /// Replaces the display for a trade, or adds one, always at index 0. For example, [A,B,C]
        /// with a message for B gives [B',A,C], and a message for D gives [D,A,B,C]. Messages that
        /// arrive while the list is null are dropped.
        /// </summary>
        private void OnTradeMessage(TradeMessage message)
        {
            var trade = message.Trade;
            if (Clusters == null)
                return;
            foreach (var display in Clusters)
            {
                if (display.Trade.Id == trade.Id)
                {
                    Clusters.Remove(display);
                    // The loop must stop right after Remove, because going on enumerating a
                    // modified collection throws.
                    break;
                }
            }
            Clusters.Insert(0, DisplayTradeBase.Create(trade));
            IsEducation = Clusters.Count == 0;
        }

        public ObservableCollection<DisplayTradeBase> Clusters
        {
            get
            {
                return _clusters;
            }
        }

        /// <summary>
        /// Reuses the existing collection when there is one, so bound views keep the same instance
        /// and see the Clear and Add notifications.
        /// </summary>
        public void InitDisplayTrades(ICollection<Trade> matches)
        {
            if (_clusters == null)
                _clusters = new ObservableCollection<DisplayTradeBase>();
            else
                _clusters.Clear();
            foreach (var trade in matches)
            {
                _clusters.Add(DisplayTradeBase.Create(trade));
            }

            // The explicit DisplayTrade loop type casts each element, so every item built by
            // DisplayTradeBase.Create must be a DisplayTrade here or the cast throws.
            foreach (DisplayTrade display in _clusters)
            {
                display.Opened += new EventHandler(ClusterOpened);
            }
            IsEducation = Clusters.Count == 0;
        }

        /// <summary>
        /// Despite the parameter name, the value is compared with TradeLineId, and every matching
        /// line in every trade is flagged. Needs _clusters to be set, because the loop throws on
        /// null.
        /// </summary>
        public void UpdateDisplayTrade(string displayTradeId)
        {
            foreach (DisplayTrade trade in _clusters)
            {
                foreach (var tradeLine in trade.TradeLines)
                    if (tradeLine.TradeLineId == displayTradeId)
                        DisplayTradeLine.SetRequiresProcessingFlag(tradeLine);
            }
        }

        private MyZalmetoHeaderViewModel _headerViewModel;
        public MyZalmetoHeaderViewModel HeaderViewModel
        {
            get { return _headerViewModel; }
            private set { _headerViewModel = value; }
        }

        private void ClusterOpened(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Each command property creates its command once and caches it, so repeated bindings get
        /// the same instance.
        /// </summary>
        public ICommand CloseTradeLineCommand
        {
            get
            {
                _closeTradeLineCommand = _closeTradeLineCommand ?? new MvxCommand<DisplayTradeLine>(CloseTradeLine);
                return _closeTradeLineCommand;
            }
        }

        /// <summary>
        /// Saves through processDisplayTradeLine first, then marks the line closed.
        /// RaiseAllPropertiesChanged is needed because State changes on the inner TradeLine model,
        /// which raises no change events for the display wrapper.
        /// </summary>
        private void CloseTradeLine(DisplayTradeLine line)
        {
            processDisplayTradeLine(line);
            line.TradeLine.State = TradeLineState.Close;
            line.RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Shared step for close, ignore and most actions. It marks the line handled, clears the
        /// RequiresProcessing flag set by UpdateDisplayTrade, tells listeners through
        /// ProcessTradesMessage, and persists the whole trade.
        /// </summary>
        private void processDisplayTradeLine(DisplayTradeLine line)
        {
            line.TradeLine.Handled = true;
            line.RequiresProcessing = false;
            _messenger.Publish<ProcessTradesMessage>(new ProcessTradesMessage(this));
            _tradeRepository.SaveTrade(line.Trade, false);
        }

        public ICommand IgnoreSuggestionCommand
        {
            get
            {
                _ignoreSuggestCommand = _ignoreSuggestCommand ?? new MvxCommand<DisplayTradeLine>(IgnoreSuggestion);
                return _ignoreSuggestCommand;
            }
        }

        /// <summary>
        /// Leaves the line's state as it is: it only marks the line handled and saved, then raises
        /// a "TradeLater" notification. The analytics service must also implement
        /// IGaAnalyticsService, or the cast throws.
        /// </summary>
        private void IgnoreSuggestion(DisplayTradeLine dtl)
        {
            ((IGaAnalyticsService)_analyticsService).SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Trade-Photos/Later[Event]");
            processDisplayTradeLine(dtl);
            _messenger.Publish(new NotificationMessage(this,
                NotificationTypeEnum.New, NotificationState.Success, "TradeLater", ""));
        }

        public ICommand TradeLineActionCommand
        {
            get
            {
                // The can-execute predicate blocks the action while the line's IsProcessing is
                // true.
                _tradeLineActionCommand = _tradeLineActionCommand ?? new MvxCommand<DisplayTradeLine>(TradeLineAction, CanTradeLineActionExecute);
                return _tradeLineActionCommand;
            }
        }

        private void InitializeHeader()
        {
            // The header is resolved from the IoC container and tied back to this view model as
            // its Session. Item selection and the view, backup and share buttons are switched off.
            HeaderViewModel = Mvx.Resolve<MyZalmetoHeaderViewModel>();
            HeaderViewModel.Session = this;
            HeaderViewModel.CanSelectItems = false;
            HeaderViewModel.HeaderTitle = "CollectStr";
            HeaderViewModel.ShowDisableViewBtn = false;
            HeaderViewModel.ShowDisableBackupBtn = false;
            HeaderViewModel.ShowDisableShareBtn = false;
            HeaderViewModel.RaiseAllPropertiesChanged();
        }

        private bool CanTradeLineActionExecute(DisplayTradeLine displayTradeLine)
        {
            return !displayTradeLine.IsProcessing;
        }


        /// <summary>
        /// Dispatches by state. Offer opens the accept flow, Accept opens collection, Complete
        /// opens the browser, and Ignore does nothing. Any other state sends a reminder without
        /// going through processDisplayTradeLine, so that line is not marked handled.
        /// </summary>
        private void TradeLineAction(DisplayTradeLine displayTradeLine)
        {
            switch (displayTradeLine.State)
            {
                case TradeLineState.Offer:
                    _analyticsService.FirePageAction("Trade[Event]");
                    processDisplayTradeLine(displayTradeLine);
                    AcceptTrade(displayTradeLine);
                    break;
                case TradeLineState.Accept:
                    _analyticsService.FirePageAction("View[Event]");
                    processDisplayTradeLine(displayTradeLine);
                    Collect(displayTradeLine);

                    break;
                case TradeLineState.Complete:
                    _analyticsService.FirePageAction("View[Event]");
                    processDisplayTradeLine(displayTradeLine);
                    ViewTrade(displayTradeLine);
                    break;
                // Collect and SelectPhotoes set Ignore while they work, so clicks during a load or
                // an open dialog are swallowed here.
                case TradeLineState.Ignore:
                    break;
                default:
                    _analyticsService.FirePageAction("Remind[Event]");
                    SendRemind(displayTradeLine);
                    break;
            }
        }

        public ICommand AddMorePhotoCommand
        {
            get
            {
                _addMorePhotoCommand = _addMorePhotoCommand ?? new MvxCommand<DisplayTradeLine>(AddMorePhoto);
                return _addMorePhotoCommand;
            }
        }

        /// <summary>
        /// Reuses the accept flow for a line that has already been traded, without calling
        /// processDisplayTradeLine first.
        /// </summary>
        private void AddMorePhoto(DisplayTradeLine tradeLine)
        {
            _analyticsService.FirePageAction("Trade-More-Photos[Event]");
            AcceptTrade(tradeLine);
        }

        /// <summary>
        /// The photo dialog is modal and returns null on cancel or close, in which case nothing
        /// below runs and the line keeps the state SelectPhotoes restored.
        /// </summary>
        private async void AcceptTrade(DisplayTradeLine tradeLine)
        {
            var newPhotos = SelectPhotoes(tradeLine.Trade, new Collection<Photo>(), tradeLine.TradeLine, false,true);

            if (newPhotos != null)
            {
                var trade = tradeLine.Trade;
                // The type before the change is kept because ReportTrade needs to know whether the
                // line started as a Request.
                var originalType = tradeLine.TradeLine.Type;
                // The line is edited under the repository's trade sync object, so other code that
                // locks the same object never sees a half-updated line.
                lock (_tradeRepository.GetTradeSyncObject())
                {
                    // Receive and Sent lines become Sent, and every other type becomes Offer. For
                    // example, a Request line turns into Offer while originalType stays Request.
                    if (tradeLine.TradeLine.Type == TradeLineType.Receive || tradeLine.TradeLine.Type == TradeLineType.Sent)
                        tradeLine.TradeLine.Type = TradeLineType.Sent;
                    else
                        tradeLine.TradeLine.Type = TradeLineType.Offer;
                    tradeLine.TradeLine.Handled = true;
                    // Each chosen photo is recorded as a SendedItem holding its path, its id and
                    // this device's id.
                    tradeLine.TradeLine.SendedItems.AddRange(newPhotos.Select(p => new SendedItem { path = p.FullPath, pid = p.ZalmetoId,  uploadDevice = _configuration.DeviceId}));
                }
                _tradeRepository.SaveTrade(trade, false);
                // The line moves to the top of its trade, and the trade moves to the top of the
                // list, so the last trade acted on is shown first.
                tradeLine.Parent.TradeLines.Remove(tradeLine);
                tradeLine.Parent.TradeLines.Insert(0, tradeLine);
                _clusters.Remove(tradeLine.Parent);
                _clusters.Insert(0, tradeLine.Parent);

                // The share goes only to this line's contact.
                var share = new Share { Invitees = new List<Contact>() { tradeLine.TradeLine.Contact }, Groups = new List<string>(), Photos = newPhotos.ToList(), InitTime = DateTime.Now };
                // The token is read once, while scheduling, so both queued items watch the same
                // cancellation.
                var token = _executionManager.CancellationToken;
                // The report stage first blocks while the execution manager is paused. If not
                // cancelled, it waits 20 seconds and reports the trade, passing true for the third
                // argument only when the line began as a Request. The success notification and the
                // Close state are applied only if no cancellation came during the report.
                var executionItem2 = ExecutionManager.CreateExecutionItem(ExecutionType.ChargeableApiCall, () =>
                {
                    _executionManager.PauseResetEvent.WaitOne();
                    if (!token.IsCancellationRequested)
                    {
                        Task.Delay(20000).Wait();
                        _tradeRepository.ReportTrade(share, true, originalType == TradeLineType.Request,
                            tradeLine.Trade.Id, tradeLine.TradeLine.ServerId);
                        if (!token.IsCancellationRequested)
                        {
                        _messenger.Publish(new NotificationMessage(this,
                            NotificationTypeEnum.Send, NotificationState.Success, "TradeSuccess", tradeLine.TradeLine.Contact.Email));
                        tradeLine.State = TradeLineState.Close;
                        }
                    }
                    // Throwing here tells the execution manager that the item ended cancelled
                    // rather than completed.
                    token.ThrowIfCancellationRequested();
                });
                // The upload stage runs first and queues the report stage only after UploadPhotos
                // returns. So the report never runs before the upload, and a cancellation between
                // the two keeps the report from being queued.
                var executionItem = ExecutionManager.CreateExecutionItem(ExecutionType.ChargeableApiCall, () =>
                {
                    _uploadRepository.UploadPhotos(share.Photos);
                    token.ThrowIfCancellationRequested();
                    _executionManager.PushAction(executionItem2);
                });
                _executionManager.PushAction(executionItem);
            }
        }

        /// <summary>
        /// Opens the trade's display URL in the dialog service's browser. Any failure is logged and
        /// not rethrown.
        /// </summary>
        private void ViewTrade(DisplayTradeLine tradeLine)
        {
            try
            {
                var url = _tradeRepository.GetDisplayUrl(tradeLine.TradeLine);
                _dialogService.ShowBrowser(url);
            }
            catch (Exception ex)
            {
                _tradeRepository.GetLogger().Error("Collect fail ({0})", ex);
            }
        }

        private async void Collect(DisplayTradeLine tradeLine)
        {
            try
            {
                // Ignore marks the line busy while photos load, so TradeLineAction drops repeated
                // clicks until the state returns to Accept at the end.
                tradeLine.State = TradeLineState.Ignore;
                var navigate = _navigator as INavigatable;
                if (navigate != null)
                {
                    navigate.DataReady = false;
                    // The exchange view gets a people cluster built from the line's contact: its
                    // id is the contact id and its title is the contact name. Its photos are
                    // loaded by the contact's email before DataReady is set back to true.
                    var peopleCluster = new Cluster();
                    peopleCluster.Id = tradeLine.TradeLine.ContactId;
                    peopleCluster.Title = tradeLine.TradeLine.Contact.Name;
                    await _photoRepository.GetPeopleClusterPhotosAsync(peopleCluster, tradeLine.Contact.Email);
                    navigate.DataReady = true;
                    var navigateEx = _navigator as INavigatableEx;
                    if (navigateEx != null)
                    {
                        navigateEx.OpenExchange(peopleCluster);
                        // The exchange opens only if the navigator also implements INavigatableEx,
                        // and then the full view is switched on.
                        _messenger.Publish<SwitchFullViewMessage>(new SwitchFullViewMessage(this, true));
                    }
                }
            }
            catch (Exception ex)
            {
                _tradeRepository.GetLogger().Error("Collect fail ({0})", ex);
            }
            // Runs after success, after a caught exception and when there is no navigator, so the
            // line always returns to Accept.
            tradeLine.State = TradeLineState.Accept;
        }

        private bool FoundContact(string email, ref string contactId)
        {
            if (_allContacts != null)
            {
                var contact = _allContacts.FirstOrDefault(c => c.email == email);
                if (contact != null)
                {
                    contactId = contact.uid;
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// A new selection dialog view model is resolved on each call. The photos passed in are the
		/// previous selection, which InviteMorePeople uses when the user steps back from choosing
		/// contacts.
		/// </summary>
		private ICollection<Photo> SelectPhotoes(Trade trade, ICollection<Photo> photoes, TradeLine tradeline, bool isBack, bool isLastSetp = false)
		{
            var selectPhotos = Mvx.Resolve<TradeSelectPhotoesViewModel>();
            selectPhotos.Init(trade, photoes, tradeline, isBack, isLastSetp); 
			var request = new UiDialogServiceRequest(selectPhotos) { Title = "Select Photos", Width = 800, Height = 600 };

            // While the dialog is open the line is held in Ignore. Clicking OK leaves it Close;
            // any other result restores the old state. For example, an Offer line goes back to
            // Offer when cancelled.
            var tl = TradeLineState.Ignore;
            if (tradeline != null)
            {
                tl = tradeline.State;
                tradeline.State = TradeLineState.Ignore;
            }

            ((IGaAnalyticsService)_analyticsService).SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Trade-Photos/Select-Photos[Page]");

			// ShowDialog returns a nullable bool. A null result, meaning no answer, is handled the
			// same way as false.
			var result = _dialogService.ShowDialog(request);

			if (result.HasValue)
			{
				if (result.Value)
				{
                    if (tradeline != null)
					    tradeline.State = TradeLineState.Close;

                    return selectPhotos.SelectedPhotos;
				}
				else
				{
                    if (tradeline != null)
					    tradeline.State = tl;

					return null;
				}
			}
			else
			{
                if (tradeline != null)
				    tradeline.State = tl;

				return null;
			}
		}

        /// <summary>
        /// Fills the line's reminder popup with a fixed message and subject, the contact, and the
        /// parent trade's Count, and uses the contact's name as the address. Then it shows the
        /// popup and closes the line.
        /// </summary>
        private void SendRemind(DisplayTradeLine tradeLine)
        {
			tradeLine.RemindMessageViewModel.Message = "I previously sent you some photos on Zalmeto.  Would love to get some of yours.";
            tradeLine.RemindMessageViewModel.Contact = tradeLine.Contact;
            tradeLine.RemindMessageViewModel.Count = tradeLine.Parent.Count;
            tradeLine.RemindMessageViewModel.ToAddress = tradeLine.Contact.Name;
			tradeLine.RemindMessageViewModel.Subject = "This is a friendly reminder";
			tradeLine.RemindPopupStaysOpen = false;
			tradeLine.ShowRemind = true;

            _analyticsService.FirePageAction("Remind[Page]");

            tradeLine.State = TradeLineState.Close;
        }

        public ICommand InviteMorePeopleCommand
        {
            get
            {
                _inviteMorePeopleCommand = _inviteMorePeopleCommand ??
                    new MvxCommand<DisplayTrade>(InviteMorePeople);
                return _inviteMorePeopleCommand;
            }
        }

        /// <summary>
        /// Alternates between two dialogs. Cancelling photos ends the method. Cancelling contacts
        /// reopens the photo dialog with the earlier selection and isBack set to true, and so on
        /// until contacts are confirmed.
        /// </summary>
        private async void InviteMorePeople(DisplayTrade displayTrade)
        {
            var trade = displayTrade.Trade;
            ICollection<Photo> newPhotos = new Collection<Photo>();
            ICollection<Contact> contacts;
            var selectContact = false;
            while(true)
            {
                newPhotos = SelectPhotoes(trade, newPhotos, null, selectContact, false);
                if (newPhotos == null)
                    return;
                selectContact = true;
                contacts = SelectContacts(trade, true);
                if (contacts != null)
                    break;
            }

            var share = new Share
            {
                Invitees = contacts.ToList(),
                Groups = new List<string>(),
                Photos = newPhotos.ToList(),
            };

            // Contacts are matched to existing lines by exact email. A new contact gets a new line
            // at index 0 in both the model list and the display list. An existing line is set to
            // Ignore and moved to the front. Since each is inserted at 0, the last contact
            // processed ends up first.
            lock (_tradeRepository.GetTradeSyncObject())
            {
                foreach (Contact contact in contacts)
                {
                    var tradeLine = displayTrade.TradeLines.FirstOrDefault(l => l.Contact.Email == contact.Email);
                    if (tradeLine == null)
                    {
                        var line = TradeLine.CreateNewTradeLine(contact);
                        trade.TradeLines.Insert(0, line);
                        tradeLine = DisplayTradeLine.FromTradeLine(trade, line);
                        tradeLine.Parent = displayTrade;
                        displayTrade.TradeLines.Insert(0, tradeLine);
                    }
                    else
                    {
                        tradeLine.TradeLine.State = TradeLineState.Ignore;
                        displayTrade.TradeLines.Remove(tradeLine);
                        displayTrade.TradeLines.Insert(0, tradeLine);
                    }
                }
            }
            // The trade moves to the top of the screen and is saved before the background work is
            // queued.
            _clusters.Remove(displayTrade);
            _clusters.Insert(0, displayTrade);
            _tradeRepository.SaveTrade(trade, false);
            var token = _executionManager.CancellationToken;
            // Same two-stage upload and report pattern as AcceptTrade. Here the report passes
            // false and a null server line id, and the notification is published without a second
            // cancellation check.
            var executionItem2 = ExecutionManager.CreateExecutionItem(ExecutionType.ChargeableApiCall, () =>
            {
                _executionManager.PauseResetEvent.WaitOne();
                if (!token.IsCancellationRequested)
                {
                    Task.Delay(20000).Wait();
                    _tradeRepository.ReportTrade(share, true, false, trade.Id, null);
                    _messenger.Publish(new NotificationMessage(this,
                        NotificationTypeEnum.New, NotificationState.Success, "Photos Shared", ""));
                }
                token.ThrowIfCancellationRequested();
            });
            var executionItem = ExecutionManager.CreateExecutionItem(ExecutionType.ChargeableApiCall, () =>
            {
                _uploadRepository.UploadPhotos(share.Photos);
                token.ThrowIfCancellationRequested();
                _executionManager.PushAction(executionItem2);
            });
            _executionManager.PushAction(executionItem);
        }

        /// <summary>
        /// Shows every contact the repository returns (passing false) for choosing invitees. A
        /// result other than true, whether false or null, gives null; otherwise a new list of the
        /// chosen invitees is returned.
        /// </summary>
        private ICollection<Contact> SelectContacts(Trade trade, bool addUser)
        {
            var tradeContacts = Mvx.Resolve<TradeSelectFriendViewModel>();
            tradeContacts.Init(_contactRepository.GetAllContacts(false), trade, addUser);
            var request = new UiDialogServiceRequest(tradeContacts) { Title = "Select Friends", Width = 800, Height = 340 };

            var result = _dialogService.ShowDialog(request);

            if (result != true)
            {
                return null;
            }

            return tradeContacts.Invitees.ToList();
        }
        public ICommand LoadedCommand
        {
            get
            {
                _loadedCommand = _loadedCommand ??
                    new MvxCommand(Loaded);
                return _loadedCommand;
            }
        }

        private void Loaded()
        {
        }

        public ICommand UnloadedCommand
        {
            get
            {
                _unloadedCommand = _unloadedCommand ??
                    new MvxCommand(Unloaded);
                return _unloadedCommand;
            }
        }

        private void Unloaded()
        {
        }


        /// <summary>
        /// Drops the list and tells bindings. Until InitDisplayTrades runs again, OnTradeMessage
        /// ignores messages and UpdateDisplayTrade would throw.
        /// </summary>
        public void Invalidate()
        {
            _clusters = null;
            RaisePropertyChanged("Clusters");
        }

        private EducationTutorialViewModel _educationMsgViewModel;
        public EducationTutorialViewModel EducationMsgViewModel
        {
            get { return _educationMsgViewModel; }
            private set { _educationMsgViewModel = value; }
        }

        public bool _isEducation;
        /// <summary>
        /// Raises a change only when the value really changes. InitDisplayTrades sets it to true
        /// when the list is empty, so the tutorial view model can be shown in place of the list.
        /// </summary>
        public bool IsEducation
        {
            get { return _isEducation; }
            set
            {
                if (_isEducation == value)
                    return;
                _isEducation = value;
                RaisePropertyChanged<bool>(() => IsEducation);
            }
        }

        /// <summary>
        /// Hands the request to the navigator if it implements IHelp; otherwise the call does
        /// nothing.
        /// </summary>
        public void ShowTutorial()
        {
            var help = _navigator as IHelp;
            if (help != null)
                help.ShowTutorial();
        }
    }
}
