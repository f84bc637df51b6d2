/*
 * Reads the signed-in user's Facebook friends and maps them to Contact objects. GetFriendsList
 * takes the access token from the persisted application settings, or asks the UI service to launch
 * a login when the stored token is null or blank. GetFriendInfo then queries me/friends with the
 * static _accessToken, and FetchFriendsList turns each entry of the response's data array into a
 * Contact. SaveFacebookCredential writes a credential's token to both the shared static field and
 * the saved settings, so every instance sees it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.FacebookService;
using Facebook;

namespace Zalmeto.Core.Plugins.Wpf.FacebookService.Shared
{
    public class FacebookServiceBase : IFacebookService
    {
        #region Fields

        /// <summary>
        /// UI service that Login uses to show the login screen; it is set once by the constructor.
        /// </summary>
        IUiService _ui;

        #endregion

        #region Constructors

        public FacebookServiceBase(IUiService ui)
        {
            _ui = ui;
        }

        #endregion

        #region Properties

        public static string ApplicationId
        {
            get { return Properties.Settings.Default.ApplicationID; }
        }

        public static string AppSecret
        {
            get { return Properties.Settings.Default.ApplicationSecret; }
        }

        public static string FacebookToken
        {
            get { return Properties.Settings.Default.FacebookToken; }
            // Setting this changes only the in-memory settings; SaveFacebookCredential calls Save
            // afterwards to persist the value.
            set { Properties.Settings.Default.FacebookToken = value; }
        }

        #endregion

        #region Methods

        public static void SaveFacebookCredential(Credential fbCredential)
        {
            _accessToken = fbCredential.Token;
            FacebookToken = _accessToken;

            Properties.Settings.Default.Save();
        }


        #endregion

        #region IFacebookService Members

        public event EventHandler LoginSuccess;

        public string Token
        {
            get;
            private set;
        }

        public string Login()
        {
            var result = _ui.LaunchLogin();
            return null; 
        }

        public ICollection<Contact> GetFriendsList()
        {
            var friends = new Collection<Contact>();
            dynamic friendInfo = null;

            // A token made only of whitespace counts as missing, the same as null.
            if (FacebookToken == null || FacebookToken.Trim().Length == 0)
            {
                getNewToken();
            }
            else
            {
                // Copies the stored token into the static field that GetFriendInfo passes to
                // FacebookClient.
                _accessToken = FacebookToken;
            }

            if (friendInfo == null)
            {
                friendInfo = GetFriendInfo();
            }

            if (friendInfo != null)
            {
                friends = FetchFriendsList(friendInfo);
            }

            return friends;
        }

        public void SendPrivateMessage(IEnumerable<Contact> friends, string msg, Uri uri)
        {
            throw new NotImplementedException();
        }
        
        #endregion

        #region Private Methods

        private ICollection<Contact> FetchFriendsList(dynamic friendInfo)
        {
            var friends = new Collection<Contact>();
            // Each entry must expose name and id members; an empty data array yields an empty
            // collection.
            foreach (dynamic friend in friendInfo.data)
            {
                var contact = new Contact();

                contact.Name = friend.name;
                contact.UserId = friend.id;
                contact.Type = ContactType.FaceBook;

                friends.Add(contact);
            }
           return friends;
        }

        public ICollection<string> GetTagedPhotosOfMe(Contact friend)
        {
            return new List<string>();
        }

        /// <summary>
        /// Shared by all instances: SaveFacebookCredential and GetFriendsList write it, and
        /// GetFriendInfo reads it.
        /// </summary>
        static string _accessToken = null;

        public bool SendInvite(Contact friend)
        {
            throw new NotImplementedException();
        }

        dynamic GetFriendInfo()
        {
            dynamic myInfo = null;
            try
            {
                var fbClient = new FacebookClient(_accessToken);
                myInfo = fbClient.Get("me/friends");
            }
            catch (FacebookOAuthException fex)
            {
                var oldToken = _accessToken;
                getNewToken();
                // Retries only when getNewToken actually replaced the token, so a token that stays
                // the same does not recurse again.
                if (_accessToken != oldToken)
                {
                    myInfo = GetFriendInfo();
                }
            }
            catch (Exception exp)
            {

            }

            // Stays null when the request threw and no retry produced a result.
            return myInfo;
        }

        private void getNewToken()
        {
           this.Login();
          
        }

        #endregion

    }
}
