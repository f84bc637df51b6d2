/*
 * A view model for a two-choice warning dialog. The bound CloseCommand receives Cancel or Disable,
 * and Close stores that choice. It then raises RequestCloseDialog with a true result for either
 * choice, so the listener must read CloseType to learn which button was chosen.
 */
using Zalmeto.Core.Plugins.UIDialogService;
using Cirrious.MvvmCross.ViewModels;
using System;
using System.Windows.Input;

namespace Zalmeto.UI.ViewModels
{
    public class DisableNotificationWarningViewModel : MvxViewModel, IDialogResultNotify
    {
        private MvxCommand<EnCloseType> _closeCommand;
        private EnCloseType _closeType;

        public DisableNotificationWarningViewModel()
        {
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
        /// The choice is stored before the event fires so that handlers reading CloseType see it.
        /// With no subscriber the choice is still kept, but nothing asks the dialog to close.
        /// </summary>
        private void Close(EnCloseType closeType)
        {
            _closeType = closeType;
            if (RequestCloseDialog != null)
                RequestCloseDialog(this, new DialogResultEventArgs(true));
        }

        public EnCloseType CloseType
        {
            get { return _closeType; }
        }

        public enum EnCloseType
        {
            Cancel,
            Disable,
        }
        public event EventHandler<DialogResultEventArgs> RequestCloseDialog;
    }
}
