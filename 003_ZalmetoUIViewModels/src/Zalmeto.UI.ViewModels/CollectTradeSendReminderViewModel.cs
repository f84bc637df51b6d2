/*
 * Backs a send-reminder dialog. Cancel and Send each record a pageview analytics event and then
 * raise RequestCloseDialog with false or true, so the dialog host can close and read the choice.
 * Text holds bindable message text.
 */
using System;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Plugins.UIDialogService;

using Zalmeto.Core.Plugins.Analytics;

namespace Zalmeto.UI.ViewModels
{
    public class CollectTradeSendReminderViewModel : MvxViewModel, IDialogResultNotify
    {
        private readonly IAnalyticsService _analyticsService;

        public CollectTradeSendReminderViewModel(IAnalyticsService analysts)
        {
            _analyticsService = analysts;
        }

        private MvxCommand _cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                _cancelCommand = _cancelCommand ?? new MvxCommand(Cancel);
                return _cancelCommand;
            }
        }

        /// <summary>
        /// Requires the injected analytics service to also implement IGaAnalyticsService, or the
        /// cast throws InvalidCastException. With no subscriber, no close request is raised.
        /// </summary>
        private void Cancel()
        {
            ((IGaAnalyticsService)_analyticsService).SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Trades/Remind/Cancel[Event]");
            if (RequestCloseDialog != null)
                RequestCloseDialog(this, new DialogResultEventArgs(false));
        }

        private MvxCommand _sendCommand;
        public ICommand SendCommand
        {
            get
            {
                _sendCommand = _sendCommand ?? new MvxCommand(Send);
                return _sendCommand;
            }
        }

        /// <summary>
        /// Same flow as Cancel, but reports true.
        /// </summary>
        private void Send()
        {
            ((IGaAnalyticsService)_analyticsService).SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Trades/Remind/Send[Event]");
            if (RequestCloseDialog != null)
                RequestCloseDialog(this, new DialogResultEventArgs(true));
        }

        public string Text { get; set; }

        /// <summary>
        /// Carries the dialog outcome: true for Send, false for Cancel.
        /// </summary>
        public event EventHandler<DialogResultEventArgs> RequestCloseDialog;
    }
}
