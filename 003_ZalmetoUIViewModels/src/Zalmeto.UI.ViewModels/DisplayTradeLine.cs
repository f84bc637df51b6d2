/*
 * Wraps one TradeLine of a Trade for display. It maps the line's raw Type and State to a single
 * display State, and from that derives the visibility flags, counts, thumbnails and message text
 * the view binds to. Instances are built through FromTradeLine, whose private setters subscribe to
 * PropertyChanged on the trade and the line, so model changes of State or Type are re-announced as
 * changes of every dependent property. The constructor pulls a reminder message view model, a
 * photo selection view model and the trade repository from the Mvx container; the reminder
 * commands use these to send a reminder, log failures and publish a success notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Repositories;
using Zalmeto.Core.Repositories.Messages;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Plugins.Analytics;
using System.Windows.Controls.Primitives;
using Cirrious.MvvmCross.UI;

namespace Zalmeto.UI.ViewModels
{
    using System.ComponentModel;


    public class DisplayTradeLine : MvxNotifyPropertyChanged
    {
        #region Static and Helper methods

        /// <summary>
        /// Assigning through the properties rather than the fields is what hooks the
        /// PropertyChanged handlers; Parent is left unset here and is filled in by
        /// DisplayTradeBase.Create.
        /// </summary>
        public static DisplayTradeLine FromTradeLine(Trade trade, TradeLine tradeLine)
        {
            var viewModel = new DisplayTradeLine { Trade = trade, TradeLine = tradeLine };
            SetRequiresProcessingFlag(viewModel);
            return viewModel;
        }


        public static void SetRequiresProcessingFlag(DisplayTradeLine displayTradeLine)
        {
            // A line whose model is not marked handled is flagged, which also turns on
            // ShowLaterMessage.
            displayTradeLine.RequiresProcessing = displayTradeLine.TradeLine.Handled == false;
        }

        private static string lockObject = string.Empty;
        private static PhotComparer _photComparer = new PhotComparer();

        /// <summary>
        /// Two photos are equal when their ZalmetoId matches; the hash uses the same key, so
        /// hashing collections stay consistent with Equals.
        /// </summary>
        private class PhotComparer : IEqualityComparer<Photo> 
        {
            public bool Equals(Photo x, Photo y)
            {
                return x.ZalmetoId == y.ZalmetoId;

            }

            public int GetHashCode(Photo obj)
            {
                return obj.ZalmetoId.GetHashCode();
            }
            #endregion

        }

        private Trade _trade;
        private TradeLine _tradeLine;
        public bool _showRemind;
        private bool _remindPopupStaysOpen;
        private bool requiresProcessing;
        private ITradeRepository _tradeRepository;
        private TradeSelectPhotoesViewModel _tradeSelectPhotoesViewModel;
        private MvxCommand _sendReminderCommand;
        private MvxCommand _cancelRemindCommand;

        /// <summary>
        /// Joins contact name, display State and trade start into one identifier string.
        /// </summary>
        public string AutomateId
        {
            get { return Title + "_" + State + "_" + Trade.StartDate; }
        }
        public bool TradeToolTip
        {
            // True only for lines whose display State is Handled.
            get
            {
                if (State == TradeLineState.Handled)
                {
                    return true;
                }
                return false;

            }
        }
        public string Title
        {
            get { return TradeLine.Contact.Name; }
        }

        public Trade Trade
        {
            get { return _trade; }
            private set
            {
                // Unhooks the previous trade before hooking the new one, so the old model can no
                // longer raise changes here; a null value throws when subscribing.
                if (_trade != value)
                {
                    if (_trade != null) _trade.PropertyChanged -= TradePropertyHasChanged;
                    _trade = value;
                    _trade.PropertyChanged += TradePropertyHasChanged;
                }
            }
        }

        public TradeLine TradeLine
        {
            get { return _tradeLine; }
            private set
            {
                // Same swap as Trade, applied to the line's own change events.
                if (_tradeLine != value)
                {
                    if (_tradeLine != null) _tradeLine.PropertyChanged -= TradeLinePropertyHasChanged;
                    _tradeLine = value;
                    _tradeLine.PropertyChanged += TradeLinePropertyHasChanged;
                }
            }
        }

        public Contact Contact
        {
            get { return TradeLine.Contact; }
        }

        public string TradeLineId
        {
            // Concatenates the trade id and the contact email with no separator.
            get { return Trade.Id + TradeLine.Contact.Email; }
        }

        public TradeLineType Type
        {
            get { return TradeLine.Type; }
        }



        public TradeLineState State
        {
            get
            {
                // Precedence: a Processing model state always wins. Otherwise types Handled and
                // WaitingForTrade read as Handled, type Completed reads as Completed, and only
                // other types show the raw state. E.g. a WaitingForTrade line in raw state Sending
                // reads Handled.
                if (TradeLine.State == TradeLineState.Processing)
                    return TradeLine.State;
                if (Type == TradeLineType.Handled || Type == TradeLineType.WaitingForTrade)
                    return TradeLineState.Handled;
                if (Type == TradeLineType.Completed)
                    return TradeLineState.Completed;
                return TradeLine.State;
            }
            set
            {
                // The setter compares and writes the raw model state, not the mapped value, so
                // assigning a state the getter already reports can still change the model.
                if (value != TradeLine.State)
                {
                    TradeLine.State = value;
                    RaiseTradeLineStateChangedEvents();
                }
            }
        }

        private void RaiseTradeLineStateChangedEvents()
        {
            // Every property whose value depends on State is re-announced here; a new State-based
            // property must be added to this list, or bound views will not refresh it.
            RaisePropertyChanged(() => State);
            RaisePropertyChanged(() => IsProcessing);
            RaisePropertyChanged(() => CanAddMorePhotos);
            RaisePropertyChanged(() => ShowAddMorePhotos);

            RaisePropertyChanged(() => ShowRemindMessage);
            RaisePropertyChanged(() => ShowTradeMessage);
            RaisePropertyChanged(() => ShowViewMessage);
            RaisePropertyChanged(() => ShowLaterMessage);
        }

        public DateTime LastActivityTime
        {
            get
            {
                return TradeLine.LastActivityTime;
            }
        }

        public IEnumerable<string> PreviewThumbnails
        {

            get
            {
                // Only lines with received items and a type other than Handled get previews: the
                // first three item ids, padded with placeholders to three. E.g. one received item
                // gives [id, placeholder, placeholder].
                if (Type != TradeLineType.Handled
                        &&
                        TradeLine.ReceivedItems.Count > 0)
                {
                    var thumbs = TradeLine.ReceivedItems.Select(i => i.pid).Take(3).ToList();
                    for (var i = thumbs.Count; i < 3; i++)
                    {
                        thumbs.Add("DefaultThumbnail");
                    }

                    return thumbs;
                }

                // An empty list keeps the view from showing placeholders when nothing was
                // received.
                return new List<string>();
            }
        }

        public string ReadyForTradedPhotosCount
        {
            get
            {
                // Counts of 1000 or more collapse to "999+". Smaller counts use the invariant
                // culture so no digit grouping appears, e.g. 42 reads "42".
                if (TradeLine.ReceivedItems.Count >= 1000)
                {
                    return "999+";
                }

                return TradeLine.ReceivedItems.Count.ToString(CultureInfo.InvariantCulture);

            }
        }

        public bool HasPreviewThumbnails
        {

            get
            {
                // Placeholders only pad a list that starts with a real id, so this is true when
                // previews were produced.
                return PreviewThumbnails != null && PreviewThumbnails.Any(t => t != "DefaultThumbnail");
            }
        }

        public bool ShowTradeMessage
        {
            get
            {
                // The default message: shown when the line is not Finished and none of the
                // reminder, processing or view messages apply.
                return State != TradeLineState.Finished
                    && !ShowRemindMessage
                    && !IsProcessing
                    && !ShowViewMessage;
            }
        }



        public bool ShowLaterMessage
        {
            get
            {
                return RequiresProcessing;
            }
        }

        public bool ShowAddMorePhotos
        {
            get
            {
                // Read as: items remain to send, and either the remind or view message is shown or
                // State is Sending, Sent or Uploading. The negated group is the De Morgan form of
                // the first four of those cases.
                return TradeLine.ToSendItems.Count != 0
                           &&
                           (
                               !(ShowRemindMessage == false
                               && ShowViewMessage == false
                               && State != TradeLineState.Sending
                               && State != TradeLineState.Sent)
                            || State == TradeLineState.Uploading
                           );
            }
        }


        public bool IsProcessing
        {
            get
            {
                return State == TradeLineState.Processing;
            }
        }

        public bool ShowRemind
        {
            get
            {
                return _showRemind;
            }
            set
            {
                if (_showRemind == value) return;
                _showRemind = value;
                RaisePropertyChanged(() => ShowRemind);
                // Opening the reminder popup always starts with RemindPopupStaysOpen cleared.
                if (_showRemind)
                {
                    RemindPopupStaysOpen = false;
                    RaisePropertyChanged(() => RemindPopupStaysOpen);
                }
            }

        }

        public bool RemindPopupStaysOpen
        {
            get
            {
                return _remindPopupStaysOpen;
            }
            set
            {
                if (_remindPopupStaysOpen != value)
                {
                    _remindPopupStaysOpen = value;
                    RaisePropertyChanged(() => RemindPopupStaysOpen);
                }
            }
        }

        public int Given { get { return TradeLine.SendedItems.Count; } }

        public int Received { get { return TradeLine.ReceivedItems.Count; } }

        public string WaitingFor
        {
            get
            {
                return TradeLine.Contact.Name;
            }
        }



        public bool ShowRemindMessage
        {
            get
            {
                // Reduces to: type Sended and display State not Processing, Completed or
                // Uploading.
                if (State != TradeLineState.Processing
                    && State != TradeLineState.Completed
                    && Type != TradeLineType.Handled
                    && Type == TradeLineType.Sended
                    && State != TradeLineState.Uploading
                    )
                    return true;

                return false;
            }
        }

        public bool ShowViewMessage
        {
            get
            {
                // True for completed lines of any non-Handled type; type Completed itself maps to
                // display State Completed, so it qualifies.
                if (State != TradeLineState.Processing
                    && Type != TradeLineType.Handled
                    && State == TradeLineState.Completed)
                    return true;

                return false;
            }
        }

        public string TradeMessage
        {
            get
            {
                // Checks run in order and the first match wins, so Processing hides any text and a
                // Handled type outranks a Completed state. E.g. a Completed line with 3 given and
                // 5 received reads "Gave 3 received 5.".
                if (State == TradeLineState.Processing)
                {
                    return "";
                }
                if (Type == TradeLineType.Handled)
                {
                    return "You and " + TradeLine.Contact.Name + " have photos each other may want.";
                }

                if (State == TradeLineState.Completed)
                {
                    var received = TradeLine.ReceivedItems.Count;
                    var given = TradeLine.SendedItems.Count;

                    return "Gave " + given + " received " + received + ".";
                }

                if (Type == TradeLineType.Sended)
                {
                    var given = TradeLine.SendedItems.Count;
                    return given + " photos given. Waiting for " + TradeLine.Contact.Name + ".";
                }

                if (Type == TradeLineType.WaitingForTrade)
                {
                    return "You and " + TradeLine.Contact.Name + " have photos each other may want.";
                }

                return "";
            }



        }

        public string TradeStatus
        {
            get
            {
                // Parent must be set, as DisplayTradeBase.Create does, or this throws; the text
                // comes from TradeLineExtensins.GenerateMessage.
                return TradeLine.GenerateMessage(Parent.Trade);
            }
        }

        public DisplayTradeBase Parent
        {
            get;
            set;
        }

        public bool CanAddMorePhotos
        {
            get
            {
                // Only Completed or Sended lines that are neither Finished nor Processing, and
                // that still have items queued to send, allow adding photos.
                if ((Type == TradeLineType.Completed || Type == TradeLineType.Sended) && State != TradeLineState.Finished && State != TradeLineState.Processing)
                {

                    return TradeLine.ToSendItems.Count > 0;
                }
                return false;
            }
        }

        public bool RequiresProcessing
        {
            get
            {
                return requiresProcessing;
            }
            set
            {
                // ShowLaterMessage mirrors this flag, so both are announced together.
                if (requiresProcessing != value)
                {
                    requiresProcessing = value;
                    RaisePropertyChanged(() => RequiresProcessing);
                    RaisePropertyChanged(() => ShowLaterMessage);
                }
            }
        }

        public RemindMessageViewModel RemindMessageViewModel { get; private set; }

        public DisplayTradeLine()
        {
            // Dependencies come from the Mvx container, so their registrations must exist before
            // any line is created; the reminder view model gets a back-reference to this line.
            RemindMessageViewModel = Mvx.Resolve<RemindMessageViewModel>();
            RemindMessageViewModel.Parent = this;
            _tradeSelectPhotoesViewModel = Mvx.Resolve<TradeSelectPhotoesViewModel>();
            _tradeRepository = Mvx.Resolve<ITradeRepository>();

        }

        public ICommand SendReminderCommand
        {
            get
            {
                _sendReminderCommand = _sendReminderCommand ?? new MvxCommand(SendReminder);
                return _sendReminderCommand;
            }
        }

        /// <summary>
        /// An async void handler: any exception, including an empty SendedItems list failing at
        /// index 0, is caught and logged instead of escaping to the caller.
        /// </summary>
        private async void SendReminder()
        {
            try
            {
                var analyticsService = Mvx.Resolve<IAnalyticsService>();
                analyticsService.SendPageviewAnalyticsRequest(@"[Desktop-PC]/Give-N-Get/Trade-Photos/Remind/Send[Event]");
               
                // Passes the contact, the typed reminder text, the first given item's id, the
                // parent's Count and the trade; the success notification is published only after
                // this completes.
                await _tradeRepository.SendReminderAsync(Contact, RemindMessageViewModel.Message, TradeLine.SendedItems[0].pid, Parent.Count, Trade);
                var messenger = Mvx.Resolve<IMvxMessenger>();
                messenger.Publish(new NotificationMessage(this, NotificationTypeEnum.Reminder, NotificationState.Success, "ReminderSuccess", Contact.Email));
            }
            catch (Exception e)
            {
                _tradeRepository.GetLogger().Error("Send Reminder Message failed error({0})", e);
            }
        }

        public ICommand CancelRemindCommand
        {
            get
            {
                _cancelRemindCommand = _cancelRemindCommand ?? new MvxCommand(CancelRemind);
                return _cancelRemindCommand;
            }
        }

        private void CancelRemind()
        {
            var analyticsService = Mvx.Resolve<IAnalyticsService>();
            analyticsService.SendPageviewAnalyticsRequest(@"[Desktop-PC]/Give-N-Get/Trade-Photos/Remind/Cancel[Event]");

            // The cancel is logged to analytics first, then the popup is hidden.
            ShowRemind = false;
        }

        private void TradePropertyHasChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a trade-level State change is forwarded, and only as State itself, not the full
            // dependent set.
            if (e.PropertyName == "State")
            {
                RaisePropertyChanged(() => State);
            }

        }

        private void TradeLinePropertyHasChanged(object sender, PropertyChangedEventArgs e)
        {
            // Display State derives from both the model State and Type, so a change to either
            // re-announces every dependent property.
            if (e.PropertyName == "State")
            {
                RaiseTradeLineStateChangedEvents();
            }

            if (e.PropertyName == "Type")
            {
                RaiseTradeLineStateChangedEvents();
            }
        }
    }
}
