/*
 * Holds the editable address, subject and text of a reminder for one contact and raises a change
 * notification on each edit, while its cancel and send commands are taken from the parent trade
 * line.
 */
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Models;
using Zalmeto.Core.Repositories;
using System.Windows.Input;

namespace Zalmeto.UI.ViewModels
{
    public class RemindMessageViewModel : MvxViewModel
    {
        private readonly ITradeRepository _tradeRepository;
        /// <summary>
        /// These public fields back the properties below; writing them directly skips change
        /// notification.
        /// </summary>
        public string _toAddress;
        public string _subject;
        public string _message;

        public Contact Contact {get;set;}
        public int Count { get; set; }
        public DisplayTradeLine Parent { get; set; }

        public RemindMessageViewModel(ITradeRepository tradeRepository)
        {
            _tradeRepository = tradeRepository;
        }

        public string ToAddress
        {
            get
            {
                return _toAddress;
            }
            set
            {
                // An equal value returns early, so an unchanged value raises no notification.
                if (_toAddress == value) return;
                _toAddress = value;
                RaisePropertyChanged(() => ToAddress);
            }
        }

        public string Subject
        {
            get
            {
                return _subject;
            }
            set
            {
                if (_subject == value) return;
                _subject = value;
                RaisePropertyChanged(() => Subject);
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                if (_message == value) return;
                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        /// <summary>
        /// Read from Parent on each access, so Parent must be set before a binding reads this
        /// property; a null Parent throws NullReferenceException.
        /// </summary>
        public ICommand CancelRemindCommand
        {
            get
            {
                return Parent.CancelRemindCommand;
            }
        }
        /// <summary>
        /// Forwards to the parent's send command in the same way; this class does no sending
        /// itself.
        /// </summary>
        public ICommand SendReminderCommand
        {
            get
            {
                return Parent.SendReminderCommand;
            }
        }
    }

}
