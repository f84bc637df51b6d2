/*
 * Represents one contact's side of a trade: received, sent and pending item lists, an activity
 * time, and a state that notifies listeners when it changes. CreateNewTradeLine builds a line set
 * up by the local user. Handled and ServerId are plain fields that raise no notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zalmeto.Core.Models
{
    public class TradeLine : INotifyPropertyChanged
    {
        private TradeLineState _state;
        public TradeLine()
        {
            // All three lists start empty so callers can add items without null checks.
            this.ReceivedItems = new List<ReceivedItem>();
            this.SendedItems = new List<SendedItem>();
            this.ToSendItems = new List<ToSendItem>();
        }

        public Contact Contact { get; set; }

        public string ContactId { get; set; }

        public List<ReceivedItem> ReceivedItems { get; set; }

        public List<SendedItem> SendedItems { get; set; }

        public List<ToSendItem> ToSendItems { get; set; }

        public TradeLineState State
        {
            get { return _state; }
            set
            {
                // The event fires only on a real change.
                if (_state != value)
                {
                    _state = value;
                    RaisePropertyChanged("State");
                }
            }
        }

        public TradeLineType Type { get; set; }

        public DateTime LastActivityTime { get; set; }

        public int ReadyforTradedPhotosCount { get; set; }

        public static TradeLine CreateNewTradeLine(Contact contact)
        {
            // State is set inside the initializer before anyone can subscribe, so no event is
            // observed. ContactId starts empty while Contact holds the object, and
            // LastActivityTime is the local current time.
            return new TradeLine() { Contact = contact, ContactId = "", LastActivityTime = DateTime.Now, State = TradeLineState.Processing, Type = TradeLineType.SetupByMe };
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            // The local copy keeps the check and the call on the same delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        public string ServerId { get; set; }

        private bool _handled = false;
        public bool Handled
        {
            get
            {
                return _handled;
            }
            set
            {
                _handled = value;
            }
        }
    }
}
