/*
 * Loads the signed-in user's Facebook friends as contacts and caches the owners of photos in which
 * the user is tagged. GetFriendsList reads the saved token from application settings, launching
 * the UI login first when it is empty. It queries me/friends through FacebookClient and maps each
 * friend to a Contact, then refreshes the tag dictionary that GetTagedPhotosOfMe reads. The access
 * token is static and shared by all instances, while the tag cache is per instance and fills only
 * when GetFriendsList runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.FacebookService;
using Zalmeto.Core.Plugins.Wpf.FacebookService.Shared;
using Facebook;
using Zalmeto.Core.Plugins.Wpf.Properties;

namespace Zalmeto.Core.Plugins.Wpf.FacebookService
{
    public class WpfFacebookService : IFacebookService
    {
		private IUiService _ui;
		/// <summary>
		/// Static, so every instance and every FacebookClient created here uses the same token;
		/// SaveFacebookCredential and GetFriendsList both set it.
		/// </summary>
		private static string _accessToken = null;

		public static string ApplicationId
		{
			get { return Settings.Default.ApplicationID; }
		}
		public static string AppSecret
		{
			get { return Settings.Default.ApplicationSecret; }
		}
		/// <summary>
		/// Backed by application settings; the setter changes only the in-memory value until
		/// Settings.Default.Save is called.
		/// </summary>
		public static string FacebookToken
		{
			get { return Settings.Default.FacebookToken; }
			set { Settings.Default.FacebookToken = value; }
		}
        #region ctor

        public WpfFacebookService()
		{
			_ui = new WpfService();
		}

        public WpfFacebookService(IUiService ui)
        {
            _ui = ui;
        }
        #endregion

		/// <summary>
		/// Keeps the token in both the static field and settings, then saves settings so it
		/// persists.
		/// </summary>
		public static void SaveFacebookCredential(Credential fbCredential)
		{
			_accessToken = fbCredential.Token;
			FacebookToken = _accessToken;
            Settings.Default.Save();
		}

		public event EventHandler LoginSuccess;
		public string Token { get; private set; }

		public string Login()
		{
			bool result = _ui.LaunchLogin();
            return null;
        }
        
        public ICollection<Contact> GetFriendsList()
        {
            Collection<Contact> contacts = new Collection<Contact>();
            dynamic friendInfo = null;

            // Either way _accessToken is reloaded from settings afterwards, so it picks up
            // whatever the login flow saved.
            if (string.IsNullOrEmpty(FacebookToken))
            {
                getNewToken();
                _accessToken = FacebookToken;
            }
            else
            {
                _accessToken = FacebookToken;
            }

            if (friendInfo == null)
            {
                friendInfo = GetFriendInfo();
            }

            if (friendInfo != null)
            {
                // The cast holds because FetchFriendsList builds a Collection<Contact>.
                contacts = (Collection<Contact>)FetchFriendsList(friendInfo);
            }

			return contacts;
        }
        #region Response
        /// <summary>
        /// Each entry in the response's data array becomes a Friend contact, with its picture URL
        /// built from that friend's id; the tag cache is refreshed afterwards.
        /// </summary>
        private ICollection<Contact> FetchFriendsList(dynamic friendInfo)
        {
            Collection<Contact> friendsList = new Collection<Contact>();

            foreach (var item in friendInfo.data)
            {
                Contact contact = new Contact()
                {
                    Name = item.name,
                    UserId = item.id
                };
				contact.Type = ContactType.Friend;
                contact.ProfilePicUrl = string.Format("https://graph.facebook.com/{0}/picture", item.id);

                friendsList.Add(contact);
            }
            dynamic taggedPhotos = GetTagedPhotos();
            return friendsList;
        }

        private dynamic GetTagedPhotos()
        {
            var fb = new FacebookClient(_accessToken);
            Collection<Contact> friendsList = new Collection<Contact>();

            // The FQL query returns the owner and source of every photo in which the current user
            // is tagged.
            dynamic taggedPhotos = fb.Get("fql", new
            {
                q = "SELECT owner, src FROM photo WHERE object_id IN (SELECT object_id FROM photo_tag WHERE subject = me())"
            });
            // The cache is cleared first so it reflects only this query; for example, two photos
            // owned by id 42 give the entry "42" mapped to both sources.
            _tagCollection.Clear();
            foreach (var item in taggedPhotos.data)
            {
                string o = item.owner.ToString();
                string v = item.src.ToString();
                if (_tagCollection.ContainsKey(o))
                {
                    _tagCollection[o].Add(v);
                }
                else
                {
                    _tagCollection.Add(o, new List<string> { v });
                }
            }
            return taggedPhotos;
        }
        private Dictionary<string, List<string>> _tagCollection = new Dictionary<string, List<string>>();
        #endregion

        public void SendPrivateMessage(IEnumerable<Contact> friends, string msg, Uri uri)
        {
			throw new NotImplementedException();
        }

		/// <summary>
		/// Builds a send-dialog URL for the friend and shows it in a modal FbDialog; a null dialog
		/// result or any exception yields false.
		/// </summary>
		public bool SendInvite(Contact friend)
		{
			try
			{
				var fb = new FacebookClient(_accessToken);

				string path = friend.UserId + "/apprequests";

				var parameters = new Dictionary<string, object>();
				parameters["link"] = "http://www.zalmeto.com?fb=" + friend.UserId;
				parameters["redirect_uri"] = "http://www.zalmeto.com?fb=" + friend.UserId;
				parameters["app_id"] = FacebookServiceBase.ApplicationId;
				parameters["access_token"] = fb.AccessToken;
				parameters["display"] = "popup";
				parameters["to"] = friend.UserId;

				var url = fb.GetDialogUrl("send", parameters);

				var webBrowser = new FbDialog(url.AbsoluteUri);

				return webBrowser.ShowDialog() ?? false;
			}
			catch (Exception)
			{
				return false;
			}
		}
		/// <summary>
		/// Matches only when UserId equals the owner id string stored by GetTagedPhotos; unknown
		/// friends get an empty list.
		/// </summary>
		public ICollection<string> GetTagedPhotosOfMe(Contact friend)
		{
			if (_tagCollection.ContainsKey(friend.UserId))
			{
				return _tagCollection[friend.UserId];
			}
			return new List<string>();
		}
        #region private action
		/// <summary>
		/// On an OAuth error it logs in again and retries recursively only if the saved token
		/// changed, so an unchanged token ends the recursion with null; other exceptions also yield
		/// null.
		/// </summary>
		private dynamic GetFriendInfo()
		{
			dynamic me = null;
			try
			{
				var fb = new FacebookClient(_accessToken);
                me = fb.Get("me/friends");
                return me;
            }

			catch (FacebookOAuthException)
			{
                getNewToken();
                if (FacebookToken != _accessToken)
                {
                    _accessToken = FacebookToken;
                    return GetFriendInfo();
                }
            }
            catch (Exception)
            {

            }
            return me;

        }

        private void getNewToken()
        {
            Login();

        }
        #endregion
    }

}
