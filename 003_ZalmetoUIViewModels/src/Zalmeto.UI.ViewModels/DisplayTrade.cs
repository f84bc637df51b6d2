/*
 * Presents one Trade to the view: photo-based properties (count, main image, a thumbnail strip of
 * at least four slots), a label with the number of people, and commands that toggle a cluster
 * tutorial and raise an Opened event. Everything reads the Trade that DisplayTradeBase.Create
 * assigns, so that property must be set before binding. The same factory fills the
 * DisplayTradeLine items in TradeLines. Commands are built on first access and cached, and state
 * changes reach bound views through RaisePropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Controls.Primitives;
using Zalmeto.Core.Models;
using Cirrious.CrossCore;
using Zalmeto.Core.Plugins.Analytics;

namespace Zalmeto.UI.ViewModels
{
    public class DisplayTrade : DisplayTradeBase
    {

        public override DisplayTradeType Type
        {
            get { return DisplayTradeType.Trade; }
        }

        public override int Count
        {
            get
            {
                // Photo count of the trade; DisplayTradeLine.SendReminder passes this value on
                // through its Parent.
                return Trade.Photos.Count;
            }
        }

        public DateTime StartDate
        {
            get { return Trade.StartDate; }
        }

        public DateTime EndDate
        {
            get { return Trade.EndDate;  }
        }



        public string MainImage
        {
            get 
            {
                // First() throws on an empty Photos list, so a trade shown here needs at least one
                // photo.
                return Trade.Photos.First().FullPath;
            }
           
        }

        public ICollection<string> ThumbnailPhotos
        { 
            get 
            {
                // With more than four photos the first one, already shown as MainImage, is
                // skipped, and the list is not capped. E.g. 6 photos give 5 paths, 2 photos give 2
                // paths plus 2 placeholders, and exactly 4 photos give all 4, including the main
                // image.
                var currents = Trade.Photos.Skip(Trade.Photos.Count > 4 ? 1 : 0).Select(p => p.FullPath).ToList();
                for (var j = currents.Count; j < 4; j++)
                {
                    currents.Add("DefaultThumbnail");
                }

                return currents;
            }
           
        }

        private string ReplaceLastOccurrence(string Source, string Find, string Replace)
        {
            int Place = Source.LastIndexOf(Find, StringComparison.Ordinal);
            if (Place > 0)
            {
                return Source.Remove(Place, Find.Length).Insert(Place, Replace);
            }
            else
            {
                return Source;
            }
                
        }

        public ICollection<TradeSuggestion> Suggestions
        {
            get 
            {
                return null;

           
            }
        }

        

   

        public bool ShowFootPanel 
        { 
            get 
            {
                return false;
            } 
        }

        public string AddMorePeopleDisplay
        {
            get
            {
                // E.g. a trade with three trade lines reads "More People(3)".
                return Trade == null ? "More People" : string.Format("More People({0})", Trade.TradeLines.Count);
            }
        }

        private bool _showTradeClusterTutorial;

        public bool ShowTradeClusterTutorial
        {
            get
            {
                return _showTradeClusterTutorial;
            }
            set
            {
                // The setter raises a change even when the value is unchanged.
                _showTradeClusterTutorial = value;
                RaisePropertyChanged(() => ShowTradeClusterTutorial);

            }
        }

        private MvxCommand _showTradeClusterTutorialCommand;

        public ICommand ShowTradeClusterTutorialCommand
        {
            get
            {
                // Created on first access and reused, so every binding gets the same command
                // instance.
                _showTradeClusterTutorialCommand = _showTradeClusterTutorialCommand ?? new MvxCommand(ShowTradeCluster);
                return _showTradeClusterTutorialCommand;
            }
        }

        private void ShowTradeCluster()
        {
            // Uses each line's display State, so lines of type Handled or WaitingForTrade count
            // here unless they are processing; without such a line the command leaves the tutorial
            // hidden.
            var hasWaitForYouTrade =
                TradeLines.Any(tr => tr.State == TradeLineState.Handled);

            if (hasWaitForYouTrade)
            {
                ShowTradeClusterTutorial = true;
            }

        }

        private MvxCommand _closeTradeClusterTutorialCommand;

        public ICommand CloseTradeClusterTutorialCommand
        {
            get
            {
                _closeTradeClusterTutorialCommand = _closeTradeClusterTutorialCommand ?? new MvxCommand(CloseTradeClusterTutorial);
                return _closeTradeClusterTutorialCommand;
            }
        }

        private MvxCommand _openCommand;

        public ICommand OpenCommand
        {
            get
            {
                _openCommand = _openCommand ?? new MvxCommand(RaiseOpened);
                return _openCommand;
            }
        }

        public event EventHandler Opened;

        protected void RaiseOpened()
        {
            var analyticsService = Mvx.Resolve<IAnalyticsService>();
            // The analytics event is sent on every invocation, before any handler runs and even
            // when nobody subscribed to Opened.
            analyticsService.FirePageAction(@"Double-Click-to-Open[Event]");

            // Copying the handler to a local keeps a concurrent unsubscribe from nulling it
            // between the check and the call.
            var opened = Opened;
            lock (this)
            {
                if (opened != null)
                {
                    opened(this, EventArgs.Empty);
                }
            }
        }

        private void CloseTradeClusterTutorial()
        {
            // Closing hides the tutorial no matter how it was opened.
            ShowTradeClusterTutorial = false;
        }
    }

    
}
