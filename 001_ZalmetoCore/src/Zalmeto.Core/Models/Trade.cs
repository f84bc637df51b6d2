/*
 * Models a trade: an id, a date window, its trade lines and its photos, with change notification
 * for its state. New trades get empty lists. When no dates are given, the window runs from
 * DateTime.MinValue to DateTime.MaxValue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Zalmeto.Core.Models
{
    public class Trade : INotifyPropertyChanged
    {
        public Trade()
            : this(start: null, end: null)
        {}

        public Trade(string id = "", DateTime? start = null, DateTime? end = null)
        {
            Id = id;
            StartDate = start ?? DateTime.MinValue;
            EndDate = end ?? DateTime.MaxValue;
            TradeLines = new List<TradeLine>();
            Photos = new List<Photo>();
        }
        private string _id;
        public string Id { get { return _id; } set { _id = value; } }

        private TradeState _tradeState;
        public TradeState TradeState
        {
            get { return _tradeState; }
            // Raises PropertyChanged only when the value actually changes, so assigning the same
            // state again stays silent.
            set { if (_tradeState != value) { _tradeState = value; RaisePropertyChanged("TradeState"); } }
        }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public List<TradeLine> TradeLines { get; set; }

        public List<Photo> Photos { get; set; }

        public int Count { get { return Photos.Count; } }

        public DateTime LastUpdateTime
        {
            // Takes the latest LastActivityTime across lines; with no lines, DefaultIfEmpty yields
            // DateTime.MinValue instead of Max throwing.
            get { return TradeLines.Select(t => t.LastActivityTime).DefaultIfEmpty().Max(); }
        }


        private void RaisePropertyChanged(string propertyName)
        {
            // The local copy keeps the null check and the call on the same delegate if a
            // subscriber leaves in between.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
