/*
 * Carries the outcome of a sign-in: success flag, token, failure type, prompt text and a download
 * link, all plain properties. convertToFailType turns a failure code string into a LoginFailType.
 */
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using System;

namespace Zalmeto.Core.Models
{ 
	public class LoginResult
	{
		public LoginResult()
		{
		}

        public bool Succeed
		{
			get{ return _succeed; }
			set{ _succeed = value; }
		}
        private bool _succeed;

		public string Token
		{
			get{ return _token; }
			set{ _token = value; }
		}
        private string _token;

		public LoginFailType FailType
		{
			get{ return _failType; }
			set{ _failType = value; }
		}
        private LoginFailType _failType;

		public string PromptMsg
		{
			get{ return _promptMsg; }
			set{ _promptMsg = value; }
		}
        private string _promptMsg;

        public string DownloadLink
        {
            get { return _downloadLink; }
            set { _downloadLink = value; }
        }
        private string _downloadLink;

        /// <summary>
        /// Compares ordinally and case-sensitively, so only the exact four codes map to specific
        /// types, and null, different casing or any other text gives SIGNIN_FAIL_OTHER. The result
        /// is returned, not stored in FailType.
        /// </summary>
        public LoginFailType convertToFailType(string failStr)
		{
            LoginFailType emResult;
			if (string.Equals("INCORRECT_CREDENTIAL", failStr))
				emResult = LoginFailType.SIGNIN_FAIL_CREDENTIAL;
			else if (string.Equals("NEED_TO_UPGRADE", failStr))
				emResult = LoginFailType.SIGNIN_FAIL_UPGRADE;
			else if (string.Equals("NOT_SUITABLE_VERSION", failStr))
				emResult = LoginFailType.SIGNIN_FAIL_ACCOUNT_TYPE;
			else if (string.Equals("FORBID_CREATE_NEW_ACCOUNT", failStr))
				emResult = LoginFailType.SIGNUP_FAIL_FORBID;
			else
				emResult = LoginFailType.SIGNIN_FAIL_OTHER;
			return emResult;
		}
	}
}
