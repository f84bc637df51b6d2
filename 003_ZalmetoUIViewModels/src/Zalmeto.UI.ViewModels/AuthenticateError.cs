/*
 * A bindable error state: each setter stores its value and then raises PropertyChanged for that
 * property, so any bound view refreshes. ShowAllError sets the three field flags in one call.
 */
using Cirrious.MvvmCross.ViewModels;

namespace Zalmeto.UI.ViewModels
{
    // The error shown on the sign-in page: a message key and the fields to mark.
    public class AuthenticateError : MvxNotifyPropertyChanged
    {
        private string _message;
        private string _downloadWord;
        private bool _hasUserError;
        private bool _hasUserEmailError;
        private bool _hasPasswordError;

        public string Message
        {
            get { return _message; }
            // There is no equality check, so every assignment raises the event, even one that
            // leaves the value unchanged.
            set
            {
                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        public string DownloadWord
        {
            get { return _downloadWord; }
            set
            {
                _downloadWord = value;
                RaisePropertyChanged(() => DownloadWord);
            }
        }

        public bool HasUserError
        {
            get { return _hasUserError; }
            set
            {
                _hasUserError = value;
                RaisePropertyChanged(() => HasUserError);
            }
        }

        public bool HasUserEmailError
        {
            get { return _hasUserEmailError; }
            set
            {
                _hasUserEmailError = value;
                RaisePropertyChanged(() => HasUserEmailError);
            }
        }

        public bool HasPasswordError
        {
            get { return _hasPasswordError; }
            set
            {
                _hasPasswordError = value;
                RaisePropertyChanged(() => HasPasswordError);
            }
        }

        /// <summary>
        /// Sets the three flags to the same value, which raises three separate notifications.
        /// Message and DownloadWord are left as they are, so ShowAllError(false) keeps the text.
        /// </summary>
        public void ShowAllError(bool show)
        {
            HasUserError = show;
            HasUserEmailError = show;
            HasPasswordError = show;
        }
    }
}
