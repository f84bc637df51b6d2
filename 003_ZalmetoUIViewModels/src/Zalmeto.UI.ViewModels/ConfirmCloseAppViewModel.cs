/*
 * Confirmation dialog view model where Stop reports true and Resume reports false through
 * RequestCloseDialog, leaving the host to act on the result.
 */
using Cirrious.MvvmCross.ViewModels;
using Zalmeto.Core.Plugins.UIDialogService;
using System;
using System.Windows.Input;

namespace Zalmeto.UI.ViewModels
{
    public class ConfirmCloseAppViewModel : MvxViewModel, IDialogResultNotify
    {
        private MvxCommand _stopCommand;
        public ICommand StopCommand
        {
            get
            {
                _stopCommand = _stopCommand ?? new MvxCommand(Stop);
                return _stopCommand;
            }
        }

        /// <summary>
        /// Passes true to the subscriber; with no subscriber the click has no effect.
        /// </summary>
        private void Stop()
        {
            if (RequestCloseDialog != null)
            {
                RequestCloseDialog(this, new DialogResultEventArgs(true));
            }
        }

        private MvxCommand _resumeCommand;
        public ICommand ResumeCommand
        {
            get
            {
                _resumeCommand = _resumeCommand ?? new MvxCommand(Resume);
                return _resumeCommand;
            }
        }
        /// <summary>
        /// Passes false to the subscriber; it is likewise ignored when nothing is attached.
        /// </summary>
        private void Resume()
        {
            if (RequestCloseDialog != null)
            {
                RequestCloseDialog(this, new DialogResultEventArgs(false));
            }
        }

        public event EventHandler<DialogResultEventArgs> RequestCloseDialog;
    }
}
