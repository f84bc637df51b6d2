/*
 * Dialog view model that closes itself with a chosen close type: CloseCommand records an
 * EnCloseType and raises RequestCloseDialog with a true result, after which the listener can read
 * CloseType.
 */
using System;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Plugins.UIDialogService;

namespace Zalmeto.UI.ViewModels
{
    public class InviteContactsFinishViewModel : MvxViewModel, IDialogResultNotify
    {
        public InviteContactsFinishViewModel()
        {
        }

        public enum EnCloseType
        {
            Normal,
            GoToBackup,
            GoToShare,
            GoToFaceBookImport
        }

        public ICommand CloseCommand
        {
            get
            {
                _closeCommand = _closeCommand ?? new MvxCommand<EnCloseType>(Close);
                return _closeCommand;
            }
        }

        /// <summary>
        /// CloseType is stored before the event is raised, so handlers already see it; with no
        /// subscriber, nothing is closed.
        /// </summary>
        private void Close(EnCloseType closeType)
        {
            _closeType = closeType;
            if (RequestCloseDialog != null)
                RequestCloseDialog(this, new DialogResultEventArgs(true));
        }

        private MvxCommand<EnCloseType> _closeCommand;
        private EnCloseType _closeType;

        public bool IsFacebook { get; set; }
        /// <summary>
        /// Negation of IsFacebook, with no setter of its own.
        /// </summary>
        public bool IsNotFacebook
        {
            get { return !IsFacebook; }
        }

        public EnCloseType CloseType
        {
            get
            {
                return _closeType;
            }
        }

        public event EventHandler<DialogResultEventArgs> RequestCloseDialog;
    }
}
