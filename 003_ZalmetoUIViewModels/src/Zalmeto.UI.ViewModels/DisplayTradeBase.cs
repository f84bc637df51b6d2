/*
 * Holds the Trade behind a trade entry and builds the display objects for it. The static Create
 * factory wraps a Trade in a DisplayTrade and fills TradeLines with one DisplayTradeLine per trade
 * line, newest activity first, wiring each line's Parent back to the entry. The other members
 * format the title and latest message, report the last update time, and drive a title edit mode
 * that three cached commands switch on and off.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;

namespace Zalmeto.UI.ViewModels
{
    public abstract class DisplayTradeBase : MvxNotifyPropertyChanged
    {
        public Trade Trade { get; protected set; }

        public abstract DisplayTradeType Type { get; }
        

        public static DisplayTradeBase Create(Trade trade)
        {
            var result = new DisplayTrade
            {
                Trade = trade
            };
            // Lines are ordered by LastActivityTime descending, so the most recently active
            // contact appears at the top; the query runs lazily inside the loop.
            var ts = trade.TradeLines.OrderByDescending(tl => tl.LastActivityTime).Select(tl => DisplayTradeLine.FromTradeLine(trade, tl));
  
            foreach (var t in ts)
            {
                result.TradeLines.Add(t);
                // Parent must be set here because DisplayTradeLine.TradeStatus and SendReminder
                // read it, and a line built only through FromTradeLine has none.
                t.Parent = result;
                DisplayTradeLine.SetRequiresProcessingFlag(t);
            }
         
            return result;
        }

        protected DisplayTradeBase() 
        {
            TradeLines = new ObservableCollection<DisplayTradeLine>();
        }

        public ObservableCollection<DisplayTradeLine> TradeLines { get; private set; }

        public string Title
        {
            get
            {
                var start = Trade.StartDate.ToString("htt");
                var end = Trade.EndDate.AddHours(1).ToString("htt"); // use the start time of the 'next' hour as end time.
                // For a start in the 14:00 hour and an end in the 15:00 hour the range reads "(2PM
                // - 4PM)"; formatting follows the current culture.
                return string.Format("{0} ({1} - {2})", Trade.StartDate.ToString("MMM d, yyyy"), start, end);
            }
        }

        /// <summary>
        /// Uses the first line of Trade.TradeLines in model order, not the newest entry of the
        /// sorted TradeLines collection.
        /// </summary>
        public string LatestMessage1 { get { return Trade.GenerateLatestMessage(); } }

        /// <summary>
        /// Max throws on a trade with no trade lines.
        /// </summary>
        public DateTime UpdatedTime { get { var times = Trade.TradeLines.Select(tradeline => tradeline.LastActivityTime); return times.Max(); } }

        /// <summary>
        /// Base entries report zero; DisplayTrade overrides this with its photo count.
        /// </summary>
        public virtual int Count
        {
            get
            {
                return 0;
            }
        }

        public bool _isEditingTitleMode;

        public bool IsEditingTitleMode
        {
            get
            {
                return _isEditingTitleMode;
            }
            set
            {
                // Returning early on an unchanged value avoids redundant change notifications.
                if (_isEditingTitleMode == value) return;
                _isEditingTitleMode = value;
                RaisePropertyChanged(() => IsEditingTitleMode);
            }
        }

        private MvxCommand _editTitleCommand;

        public ICommand EditTitleCommand
        {
            get
            {
                _editTitleCommand = _editTitleCommand ?? new MvxCommand(EditTitleInfo);
                return _editTitleCommand;
            }
        }

        private MvxCommand<string> _saveTitleInfoCommand;

        public ICommand SaveTitleInfoCommand
        {
            get
            {
                _saveTitleInfoCommand = _saveTitleInfoCommand ?? new MvxCommand<string>(SaveTitleInfo);
                return _saveTitleInfoCommand;
            }
        }

        private MvxCommand _cancelTitleInfoCommand;

        public ICommand CancelTitleInfoCommand
        {
            get
            {
                _cancelTitleInfoCommand = _cancelTitleInfoCommand ?? new MvxCommand(CancelEditTitleInfo);
                return _cancelTitleInfoCommand;
            }
        }

        private void EditTitleInfo()
        {
            IsEditingTitleMode = true;
        }

        private void CancelEditTitleInfo()
        {
            IsEditingTitleMode = false;
        }

        private void SaveTitleInfo(string newTitle)
        {
            // Saving leaves edit mode the same way cancelling does.
            CancelEditTitleInfo();
        }


    }
}
