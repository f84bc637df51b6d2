/*
 * Keeps the app's list of photo trades in step with the service. It fetches server trades, pending
 * trades and suggestions and merges them by cluster id into Trade objects, each holding TradeLines
 * keyed by contact email. It carries each line's Handled flag over from the trades already held in
 * memory or in the local DB, then publishes the result through the messenger. GetAllTrades,
 * CheckTradeNow and the poll timer all refresh through InitTrades under _syncObj, and each one
 * rearms a one-shot 20-minute timer. Separately, it listens to people-cluster messages and keeps,
 * for each contact, the dates of received shared photos, which it saves to the local DB. Trade
 * saves take _dbSyncObj, and reminder updates take _tradeSync, which other code can get from
 * GetTradeSyncObject.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Utility;
using System.Linq;
using Zalmeto.Core.Plugins.LocalDB;
using Zalmeto.Core.Plugins.Logging;
using Zalmeto.Core.Repositories.Messages;
using System.IO;

namespace Zalmeto.Core.Repositories
{
	public class TradeRepository : ITradeRepository
	{
		/// <summary>
		/// Poll delay in milliseconds: 1000*60*20 = 1,200,000 ms, which is 20 minutes between
		/// automatic server refreshes.
		/// </summary>
		private const int _pollInterval = 1000*60*20;

		private readonly IZalmetoService _zalmetoService;
		private readonly IPhotoRepository _photoRepository;
		private readonly INotificationRepository _notificationRepository;
		private readonly IMvxMessenger _messenger;
		private readonly ILocalDB _localDb;
		private readonly ILogger _logger;
		/// <summary>
		/// Cleared before every timed or manual refresh; nothing in this class adds entries to it.
		/// </summary>
		private Dictionary<string,MvxMessage> _popUpNotifications ;
		/// <summary>
		/// For each contact, the distinct calendar dates of received shared photos; always read
		/// through the lazy property below, never directly.
		/// </summary>
		private Dictionary<ZalmetoContact,List<DateTime>> _exchangedPhotosDateDictionary;

		private MvxSubscriptionToken _tokenListPeople;
		private MvxSubscriptionToken _tokenListPeoplePhoto;

		/// <summary>
		/// Loads the map from the local DB the first time it is read and starts with an empty map
		/// if the DB returns null. After that the in-memory copy is the one used, and the DB is
		/// only written to.
		/// </summary>
		private Dictionary<ZalmetoContact, List<DateTime>> ExchangedPhotosDateDictionary
		{
			get
            {
                if (_exchangedPhotosDateDictionary == null)
                {
                    var dictionary = _localDb.FetchExchangedPhotosDate();
                    if (dictionary != null)
                        _exchangedPhotosDateDictionary = dictionary.toDictionary();
                    else
                        _exchangedPhotosDateDictionary = new Dictionary<ZalmetoContact, List<DateTime>>();
                }
			    return _exchangedPhotosDateDictionary;
                
			}
		}

		/// <summary>
		/// Adds an empty date list for a contact whose id is not yet a key. Uniqueness is checked
		/// by id, so a second ZalmetoContact instance with the same id is skipped. Nothing is saved
		/// here; the entry reaches the DB on the next date update.
		/// </summary>
		public void AddContactToExchangedPhotoDateDictionary(ZalmetoContact contact)
		{
			lock(this)
				if (ExchangedPhotosDateDictionary.Keys.All(c => c.id != contact.id))
			{
				ExchangedPhotosDateDictionary.Add(contact,new List<DateTime>());
			}
		}

		/// <summary>
		/// Replaces the whole date list of the contact with this id, then saves the full map. If no
		/// contact with that id has been added yet, the dates are dropped, so the people-list
		/// message must be handled before the photos message for the same person.
		/// </summary>
		public void AddDateToExchangedPhotoDateDictionaryForContact(string id, List<DateTime> dateTimes)
		{
			lock(this)
			{
				var contact =ExchangedPhotosDateDictionary.Keys.SingleOrDefault(c => c.id == id);
				if (contact == null)
					return;
				ExchangedPhotosDateDictionary[contact] = dateTimes;
				_localDb.SaveExchangedPhotosDate(new ExchangedPhotosDate(ExchangedPhotosDateDictionary));
			}
		}


		/// <summary>
		/// Guards trade-line edits made by reminders; handed out by GetTradeSyncObject so callers
		/// can share the same lock.
		/// </summary>
		private object _tradeSync = new object(); 
		/// <summary>
		/// Serialises local DB writes of trades and removals from _trades.
		/// </summary>
		private object _dbSyncObj = new object();
		/// <summary>
		/// Serialises the merge in InitTrades against RemoveTrade.
		/// </summary>
		private readonly object _syncObj = new object();

		private readonly IConfiguration _configuration;
		/// <summary>
		/// One-shot timer that is replaced after every refresh instead of running periodically.
		/// </summary>
		private ZalmetoTimer _pollTimer;
		/// <summary>
		/// Merged trades, newest first; null until the first merge, which starts from the local DB
		/// copy.
		/// </summary>
		private List<Trade> _trades; 

		/// <summary>
		/// Set once under lock(this) so ContinueUnfinishTrade walks the trades at most once per
		/// instance.
		/// </summary>
		private bool _continueUnfinishTrade = false;

		/// <summary>
		/// Wires in the services and subscribes to the two people-cluster messages. Keeping the
		/// tokens in fields keeps the subscriptions alive, because MvvmCross messenger
		/// subscriptions are weak by default.
		/// </summary>
		public TradeRepository(IMvxMessenger messenger,IPhotoRepository photo ,IZalmetoService zalmeto,ILocalDB localDb,ILogger logger,IConfiguration config, INotificationRepository notification)
		{
			_photoRepository = photo;
			_messenger = messenger;
			_zalmetoService = zalmeto;
			_localDb = localDb;
			_logger = logger;
			_configuration = config;
			_notificationRepository = notification;
			_tokenListPeople = messenger.Subscribe<GetAllPeopleClusterRawMessage>(OnGetAllPeopleClusterMessage);
			_tokenListPeoplePhoto = messenger.Subscribe<GetPeopleClusterPhotosMessage>(OnGetPeopleClusterPhotosMessage);
			_popUpNotifications = new Dictionary<string, MvxMessage>();
		}

		/// <summary>
		/// Takes the photos that are SharedPhoto with IsReceived set and keeps their distinct
		/// TakenDate.Date values. For example, photos taken at 09:00 and 18:00 on one day and one
		/// taken the next day give two dates.
		/// </summary>
		void OnGetPeopleClusterPhotosMessage(GetPeopleClusterPhotosMessage message)
		{
		    var list = (from p in message.Cluster.Photos where p is SharedPhoto && ((SharedPhoto) p).IsReceived select p.TakenDate.Date).Distinct().ToList();
		    AddDateToExchangedPhotoDateDictionaryForContact(message.Cluster.Id,list);
		}

		/// <summary>
		/// Registers every person in the cluster list as a contact with an empty date list, mapping
		/// email, uid and fullname to contactInfo, id and name.
		/// </summary>
		void OnGetAllPeopleClusterMessage(GetAllPeopleClusterRawMessage message)
		{
			foreach (var friend in message.Clusters)
			{
				AddContactToExchangedPhotoDateDictionary(new ZalmetoContact { contactInfo = friend.email, id = friend.uid, name = friend.fullname, type = "" });
			}
		}

		/// <summary>
		/// Starts the share on the server only when KShares is still null, so calling again for the
		/// same share does not start it twice; a null result from the service throws. Each photo
		/// not yet flagged is then marked shared and saved, and photos already flagged are not
		/// saved again.
		/// </summary>
		public void ReportTrade(Share share, bool istrade, bool isRecommand = false, string clusterId = null, string serverId = null)
		{
			if(share.KShares == null) { 
                share.KShares = _zalmetoService.StartShare(share, istrade, isRecommand, clusterId, serverId);
				if (share.KShares == null)
					throw new Exception("share fail");
			}

		    foreach (var photo in share.Photos)
		    {
			if (!photo.Shared)
			{
				photo.Shared = true;
				_localDb.SavePhoto(photo);
			}
		    }
		}

		/// <summary>
		/// Runs on a background task. It resolves the sample photo id to its pathBase, using an
		/// empty string when the service returns none, and sends the email. Under _tradeSync it
		/// then stamps the line whose contact email matches with the current time, saves the trade
		/// and publishes a TradeMessage; the save and publish still happen when no line matches.
		/// </summary>
		public Task SendReminderAsync(Contact contact, string message, string sample, int count,Trade trade)
		{
			return Task.Factory.StartNew(() =>
				{
					var photo = _zalmetoService.FetchPhotoById(sample);
					var samplelink = photo == null ? "" : photo.pathBase;
					_zalmetoService.SendReminderEmail(contact, message, samplelink, count);
					lock (_tradeSync)
					{
						var line = trade.TradeLines.FirstOrDefault(t=>t.Contact.Email == contact.Email);
						if (line != null)
						{
							
							line.LastActivityTime = DateTime.Now;

						}

						SaveTrade(trade);
						_messenger.Publish(new TradeMessage(this, trade));
					}
				});
		}

        public object GetTradeSyncObject()
        {
            return _tradeSync;
        }

        /// <summary>
        /// Returns the line for the contact's email; a missing line is created and inserted at
        /// index 0.
        /// </summary>
        private TradeLine GetTradeLineFromTradeForContact(Trade trade, Contact contact)
        {
            var line = trade.TradeLines.FirstOrDefault(tl => tl.Contact.Email == contact.Email);
            if (line == null)
            {
                line = TradeLine.CreateNewTradeLine(contact);
                trade.TradeLines.Insert(0,line);
            }

            return line;
        }

        /// <summary>
        /// Same lookup, built from a share contact, and it also sets ContactId on the found or
        /// created line, using an empty string in place of a null id.
        /// </summary>
        private TradeLine GetTradeLineFromTradeForZalmetoContact(Trade trade, ZalmetoShareContact kcontact)
        {
            var contact = ContactFromZalmetoShareContact(kcontact);
			var line = trade.TradeLines.FirstOrDefault(tl => tl.Contact.Email == contact.Email);
            if (line == null)
            {
	            line =TradeLine.CreateNewTradeLine(contact);
				trade.TradeLines.Insert(0, line);
            }

	        if (kcontact == null)
	        {
				line.ContactId = "";
	        }
	        else
	        {
	            line.ContactId = kcontact.ContactId == null ? "" : kcontact.ContactId;
	        }

            return line;
        }

	    /// <summary>
	    /// Uses the email as the display name when Name is null.
	    /// </summary>
	    private Contact ContactFromZalmetoShareContact(ZalmetoShareContact contact)
	    {
	        return new Contact()
	        {
	            Email = contact.Email,
	            Name = contact.Name ?? contact.Email
	        };
	    }

		/// <summary>
		/// Only sends the email on a background task and returns the service's result; no trade is
		/// changed or saved.
		/// </summary>
		public Task<bool> SendReminderMessage(Contact contact, string message, string sample, int count)
		{
			return Task<bool>.Factory.StartNew(() => _zalmetoService.SendReminderEmail(contact, message, sample, count));
		}

		/// <summary>
		/// Merges on a background thread and then rearms the poll, so each call moves the next
		/// automatic refresh 20 minutes out from now.
		/// </summary>
		public Task<ICollection<Trade>> GetAllTrades(bool reload = false)
		{
			return Task<ICollection<Trade>>.Factory.StartNew(() =>
				{
					var ret = InitTrades(reload);
					SetTradePoll();
				    return ret;
				});
		}

		/// <summary>
		/// Disposes the previous timer before creating a new one with period -1, so it fires once
		/// after _pollInterval.
		/// </summary>
		private void SetTradePoll()
		{
			if(_pollTimer != null)
				_pollTimer.Dispose();
			_pollTimer = new ZalmetoTimer(OnPollTimer, null, _pollInterval, -1);
		}
		
		/// <summary>
		/// Timer callback. Clearing pop-ups, refreshing and rearming here is what makes polling
		/// repeat every 20 minutes.
		/// </summary>
		private void OnPollTimer(object state)
		{
			_popUpNotifications.Clear();
			InitTrades(true);
			SetTradePoll();
		}
		
		/// <summary>
		/// Same refresh as the timer, but run synchronously on the caller's thread; it also
		/// restarts the 20-minute wait.
		/// </summary>
		public void CheckTradeNow()
		{
			_popUpNotifications.Clear();
			InitTrades(true);
			SetTradePoll();
		}

		private void UpdateTrade(Trade trade)
		{
			if(_trades != null && _trades.Contains(trade) ){

				var replaceTrade = _trades.Find( x => x.Id == trade.Id  );
				if(replaceTrade != null)
					replaceTrade = trade;
			}
		}

		/// <summary>
		/// Writes one trade to the local DB under _dbSyncObj, so it cannot interleave with
		/// SaveTrades or RemoveTrade.
		/// </summary>
		public void SaveTrade(Trade trade ,bool newtrade = false)
		{
			lock (_dbSyncObj)
			{
				UpdateTrade(trade);
				_localDb.SaveTrade(trade);
			}
		}

		/// <summary>
		/// Batch version of SaveTrade: every trade goes to the local DB in a single call under the
		/// same lock.
		/// </summary>
		private void SaveTrades(IList<Trade> trades)
		{
			lock (_dbSyncObj)
			{
					foreach (var trade in trades)
				{
					UpdateTrade(trade);
				}
				_localDb.SaveTrades(trades);
			}
		}

		/// <summary>
		/// The collect and display URLs are the same exchange link for the line.
		/// </summary>
		public string GetCollectUrl(TradeLine line)
		{
			return GetTradeLineUrl(line);
		}
		
		public string GetDisplayUrl(TradeLine line)
		{
			return GetTradeLineUrl(line);
		}


		/// <summary>
		/// Takes _syncObj and then _dbSyncObj; any code that takes both should use this order. Only
		/// the in-memory list changes, and the trade stays in the local DB.
		/// </summary>
		public void RemoveTrade(Trade trade)
		{
			lock (_syncObj)
			lock (_dbSyncObj)
			{
				if (_trades.Contains(trade))
					_trades.Remove(trade);
			}
		}

		public ILogger GetLogger()
		{
			return _logger;
		}

        /// <summary>
        /// Reads straight from the local DB and bypasses both the in-memory list and the server.
        /// </summary>
        public ICollection<Trade> FetchAllTrades()
        {
            return _localDb.FetchAllTrades();
        }

		/// <summary>
		/// Appends "cf/share/exchange-" and the line's ContactId to the service base URL, then
		/// wraps it with GetLongJumpUrl and the stored Zalmeto login token. ContactId "abc" gives
		/// base + "cf/share/exchange-abc".
		/// </summary>
		private string GetTradeLineUrl( TradeLine line)
		{
			return _zalmetoService.GetLongJumpUrl(_localDb.FetchCredentialByType(LoginType.Zalmeto).Token, _zalmetoService.GetBaseUrl() + "cf/share/exchange-" + line.ContactId);
		}

		/// <summary>
		/// Uses an empty list in place of any null server list so the merge always runs. It then
		/// publishes the merged list, asks notifications to refresh, and returns the same list
		/// instance held in _trades.
		/// </summary>
		private ICollection<Trade> InitTrades(bool reload)
		{
			
			lock (_syncObj)
			{
				MergeTrade2(_zalmetoService.FetchAllTrades() ?? new List<ZalmetoTrade2>(),
					_zalmetoService.FetchPendingTrades() ?? new List<ZalmetoPendingTrade>(),
					_zalmetoService.FetchSuggestions() ?? new List<ZalmetoRecommandation>());
				
				_messenger.Publish(new AllTradesMessage(this,_trades));
				_notificationRepository.GetAllNotifications(true);
				return _trades;
			
			}
		}

        /// <summary>
        /// Rebuilds _trades from the server lists in a fixed order: matched trades, then pending
        /// trades, then suggestions. Handled flags are carried over from the previous lines, and
        /// the number of new requests is published.
        /// </summary>
        private void MergeTrade2(IEnumerable<ZalmetoTrade2> serverTrades, IEnumerable<ZalmetoPendingTrade> pendingTrades, IEnumerable<ZalmetoRecommandation> suggests)
        {
            var exisingLine = new Dictionary<string, TradeLine>();
            // On the first merge the previous state comes from the local DB, so Handled flags
            // survive a restart.
            if (_trades == null)
                _trades = _localDb.FetchAllTrades();

            if (_trades != null)
            {
                foreach (var t in _trades)
                {
                    foreach (var line in t.TradeLines)
                    {
                        exisingLine[t.Id + line.Contact.Email] = line;
                    }
                }
            }

            var alltrades = new Dictionary<string, Trade>();
            // Cluster ids in the matched list must be unique, and a duplicate throws. Trades with
            // no matches come back null and are left out.
            foreach (var kTrade in serverTrades)
            {
                if (alltrades.ContainsKey(kTrade.cluster_id))
                {
                    throw new Exception("should not happend");
                }
                var newTrade = GenerateNewTradeFromZalmetoTrade2(kTrade);
                if (newTrade != null)
                    alltrades[kTrade.cluster_id] = newTrade;
            }

            // A pending trade joins the matched trade with the same cluster id, or else becomes a
            // new trade.
            foreach (var pend in pendingTrades)
            {
                if (alltrades.ContainsKey(pend.cluster_id))
                {
                    UpdateTradeFromZalmetoPendingTrade(alltrades[pend.cluster_id], pend);
                }
                else
                {
                    var newTrade = GenerateNewTradeFromZalmetoPendingTrade(pend);
                    if (newTrade != null)
                        alltrades[pend.cluster_id] = newTrade;
                }
            }

	        // A suggestion adds a line only when its email is not already in that trade; otherwise
	        // it starts a trade of its own.
	        foreach (var s in suggests)
	        {

		        if (alltrades.ContainsKey(s.cluster_id))
		        {
			        UpdateTradeFromZalmetoSuggest(alltrades[s.cluster_id], s);
		        }
		        else
                {
			        var newTrade = GenerateNewTradeFromZalmetoSuggest(s);
			        if (newTrade != null)
				        alltrades[s.cluster_id] = newTrade;
		        }
	        }



            var newItems = 0;
           
            foreach (var trade in alltrades.Values)
            {
                //check whether the trade has been handled

                trade.TradeLines = trade.TradeLines.OrderByDescending(l => l.LastActivityTime).ToList();

                foreach (var line in trade.TradeLines)
                {
                    var existLine = exisingLine.ContainsKey( trade.Id+line.Contact.Email) ?exisingLine[trade.Id+line.Contact.Email] :null;

                    if ( line.Type == TradeLineType.SetupByMe)
                        line.Handled = true;
                    else if ( existLine != null && existLine.Handled && ( existLine.Type == TradeLineType.SetupByOtherPeople || ( existLine.Type == TradeLineType.SetupByMe && line.Type != TradeLineType.Both) || ( existLine.Type == TradeLineType.Both && line.Type == TradeLineType.Both)))
                        line.Handled = true;
                    else 
                        line.Handled = false;

                    // Counts unhandled lines that are not server suggestions; the count is
                    // published even when it is zero.
                    if (!line.Handled && line.Type != TradeLineType.ServerSuggest)
                    {
                        newItems++;
                    }
                }
            }
            _messenger.Publish(new NewTradeRequestMessage(this, newItems));
            // After the sort above, TradeLines[0] is each trade's most recent line. Every trade
            // kept here has at least one line, because the generate methods either add one or
            // return null.
            _trades = alltrades.Values.OrderByDescending(t => t.TradeLines[0].LastActivityTime).ToList();
        }

        /// <summary>
        /// Adds a suggestion line only for a new email; a line that already exists is left
        /// unchanged.
        /// </summary>
        private static Trade UpdateTradeFromZalmetoSuggest(Trade trade, ZalmetoRecommandation kRecommandation)
        {
            var line = trade.TradeLines.FirstOrDefault(l => l.Contact.Email == kRecommandation.matchEmail);
            if (line == null)
            {
                var newLine = GenerateNewTradeLineFromZalmetoRecommandation(kRecommandation);
                trade.TradeLines.Add(newLine);
            }

            return trade;
        }


        /// <summary>
        /// A suggestion-only trade takes its photos from ToSendItems alone (isSuggest true).
        /// </summary>
        private Trade GenerateNewTradeFromZalmetoSuggest(ZalmetoRecommandation kRecommandation)
        {
            var trade = new Trade(kRecommandation.cluster_id, kRecommandation.startDate, kRecommandation.endDate);
            trade.TradeLines.Add(GenerateNewTradeLineFromZalmetoRecommandation(kRecommandation));
	        trade.Photos = GetAllPhotosFromTradeLine(trade.TradeLines[0],true);
	        return trade;
        }

	    /// <summary>
	    /// Suggested lines have type ServerSuggest, so the merge never counts them as new requests;
	    /// every item to share is copied into ToSendItems.
	    /// </summary>
	    private static TradeLine GenerateNewTradeLineFromZalmetoRecommandation(ZalmetoRecommandation kRecommandation)
	    {
		    var contact = new Contact()
		    {
			    Email = kRecommandation.matchEmail,
			    Name = kRecommandation.matchFullname
		    };

		    var line = new TradeLine()
		    {
			    ServerId = kRecommandation.id,
			    Contact = contact,
			    ContactId = kRecommandation.matchUid,
			    LastActivityTime = kRecommandation.timestamp,
			    State = TradeLineState.MatchFound,
			    Type = TradeLineType.ServerSuggest,
			    ToSendItems = kRecommandation.itemsToShare.Select(i => new ToSendItem()
			    {
				    pid = i.pid,
				    path = i.uploadPath,
				    uploaded = i.uploaded,
				    uploadDevice = i.uploadDevice
			    }).ToList()
		    };
		    return line;
	    }

	    /// <summary>
	    /// For each pending contact, adds a line when the email is absent. When the email is
	    /// already present it calls UpdateTradeLineFromZalmetoPending, which throws and so ends the
	    /// whole merge.
	    /// </summary>
	    private static Trade UpdateTradeFromZalmetoPendingTrade(Trade trade, ZalmetoPendingTrade kTrade)
        {
            foreach (var p in kTrade.pendings)
            {
                var line = trade.TradeLines.FirstOrDefault(l => l.Contact.Email == p.matchEmail);
                if (line == null)
                    trade.TradeLines.Add(GenerateNewTradeLineFromZalmetoPending(p));
                else
                    UpdateTradeLineFromZalmetoPending(line, p);
            }
            
            return trade;
        }

        /// <summary>
        /// Throws for every input.
        /// </summary>
        private static void UpdateTradeLineFromZalmetoPending(TradeLine line, ZalmetoPending zalmetoPending)
        {
            throw new Exception("should not happened");
        }

        /// <summary>
        /// Returns null when there are no pendings, and the merge then drops it; photos come from
        /// the first line.
        /// </summary>
        private Trade GenerateNewTradeFromZalmetoPendingTrade(ZalmetoPendingTrade kTrade)
        {
            var trade = new Trade(kTrade.cluster_id, kTrade.startDate, kTrade.endDate);
            foreach (var p in kTrade.pendings)
                trade.TradeLines.Add(GenerateNewTradeLineFromZalmetoPending(p));

            if (trade.TradeLines == null ||trade.TradeLines.Count == 0)
                return null;
            trade.Photos = GetAllPhotosFromTradeLine(trade.TradeLines[0]);
            return trade;
        }

	    /// <summary>
	    /// Items uploaded from this device (uploadDevice equals DeviceId) become local photos,
	    /// split into directory and file name. Other items become remote photos that use pid as
	    /// their Url. ToSendItems are kept only if uploaded or from this device. Except for
	    /// suggestions, SendedItems are combined with them through Union, which removes duplicates
	    /// as Photo's equality defines them.
	    /// </summary>
	    private List<Photo> GetAllPhotosFromTradeLine(TradeLine line,bool isSuggest =false)
	    {
		    var update = from i in line.ToSendItems where i.uploaded || i.uploadDevice == _configuration.DeviceId select
			    (i.uploadDevice == _configuration.DeviceId
				    ? new Photo()
				    {
					    Path = Path.GetDirectoryName(i.path),
					    Name = Path.GetFileName(i.path),
					    ZalmetoId = i.pid,
					    IsRemote = false
				    }
				    : new Photo()
				    {
					    ZalmetoId = i.pid,
					    Url = i.pid,
					    IsRemote = true
				    });
            if(isSuggest)
				return update.ToList();
			else
				return
					(from i in line.SendedItems select
						 (i.uploadDevice == _configuration.DeviceId
							 ? new Photo()
							 {
								 ZalmetoId = i.pid,
								 Path = Path.GetDirectoryName(i.path),
								 Name = Path.GetFileName(i.path),
								 IsRemote = false
							 }
							 : new Photo()
							 {
								 ZalmetoId = i.pid,
								 Url = i.pid,
								 IsRemote = true
							 })).Union(update).ToList();
	    }

		/// <summary>
		/// Pending lines are WaitForJoin and SetupByMe, so the merge always marks them handled.
		/// Only the email is known, so Contact.Name stays unset.
		/// </summary>
		private static TradeLine GenerateNewTradeLineFromZalmetoPending(ZalmetoPending kPending)
        {
            var contact = new Contact
            {
                Email = kPending.matchEmail
            };

            var line = new TradeLine
            {
                Contact = contact,
                LastActivityTime = kPending.updateTime,
                State = TradeLineState.WaitForJoin,
                Type = TradeLineType.SetupByMe,
                SendedItems = kPending.itemsShared.Select(i =>new SendedItem()
                {
                    path = i.uploadPath,
                    pid = i.pid,
                    uploadDevice = i.uploadDevice
                }).ToList(),
		    ToSendItems = kPending.itemsToShare.Select(i => new ToSendItem()
		    {
			    pid = i.pid,
			    path = i.uploadPath,
			    uploaded = i.uploaded,
			    uploadDevice = i.uploadDevice
		    }).ToList()
            };
            return line;
        }

        /// <summary>
        /// Builds a trade from a matched server cluster; it is null when there are no matches.
        /// </summary>
        private Trade GenerateNewTradeFromZalmetoTrade2(ZalmetoTrade2 kTrade)
        {
            var trade = new Trade(kTrade.cluster_id, kTrade.startDate, kTrade.endDate);
            foreach(var m in kTrade.matches)
                trade.TradeLines.Add(GenerateNewTradeLineFromZalmetoMatch(m));

			if(trade.TradeLines == null || trade.TradeLines.Count == 0)
                return null;

		    trade.Photos = GetAllPhotosFromTradeLine(trade.TradeLines[0]);

            return trade;
        }

        /// <summary>
        /// Type comes from the item counts: items both shared and received gives Both, only shared
        /// gives SetupByMe, and anything else, including neither, gives SetupByOtherPeople. For
        /// example, 3 shared and 0 received gives SetupByMe.
        /// </summary>
        private static TradeLine GenerateNewTradeLineFromZalmetoMatch(ZalmetoMatch kMatch)
        {
            var contact = new Contact
            {
                Email = kMatch.matchEmail,
                Name = kMatch.matchFullname
            };

            var line = new TradeLine
            {
                ServerId = kMatch.matchClusterId,
                Contact = contact,
                ContactId = kMatch.matchUid,
                LastActivityTime = kMatch.updateTime,
                State = TradeLineState.MatchFound
            };
            if (kMatch.itemsShared.Count != 0 &&
                kMatch.itemsReceived.Count != 0)
                line.Type = TradeLineType.Both;
            else if (kMatch.itemsShared.Count != 0)
                line.Type = TradeLineType.SetupByMe;
            else
                line.Type = TradeLineType.SetupByOtherPeople;



            line.SendedItems = kMatch.itemsShared.Select(i =>new SendedItem()
            {
                path = i.uploadPath,
                pid = i.pid,
                uploadDevice = i.uploadDevice
            }).ToList();

            line.ReceivedItems = kMatch.itemsReceived.Select(i => new ReceivedItem()
            {
                pid = i.pid,
                uploadDevice = i.uploadDevice
            }).ToList();

		    line.ToSendItems = kMatch.itemsToShare.Select(i => new ToSendItem()
		    {
			    pid = i.pid,
			    path = i.uploadPath,
			    uploaded = i.uploaded,
			    uploadDevice = i.uploadDevice
		    }).ToList();
		    
			return line;
        }

        /// <summary>
        /// The flag is tested and set inside lock(this), so only the first call goes on to walk the
        /// lines in Processing state.
        /// </summary>
        private void ContinueUnfinishTrade()
        {
            lock(this)
            {
                if (_continueUnfinishTrade)
                    return;
                _continueUnfinishTrade = true;
            }

            foreach (var trade in _trades)
            {
                foreach (var line in trade.TradeLines)
                {
                    if (line.State == TradeLineState.Processing)
                    {
                        
                    }
                }
            }
        }

        /// <summary>
        /// When both invitors and suggestions exist, it returns the invitor lines first, then
        /// suggestions whose email is not among them, without sorting. When only one kind exists,
        /// it returns those lines newest first.
        /// </summary>
        private List<TradeLine> GetNewTradeLine(ZalmetoTrade trade)
        {
            IEnumerable<TradeLine> invitorLines = null, suggestLines = null;
            if (trade.Invitors != null && trade.Invitors.Count > 0)
            {
                invitorLines = trade.Invitors.Select(people => GenerateNewTradeLineFromZalmetoPeople(people)).ToList();
            }

            if (trade.Suggestions != null && trade.Suggestions.Count > 0)
            {
                suggestLines = trade.Suggestions.Select(suggest => GenerateNewTradeLineFromZalmetoSuggest(suggest));    
            }

            if (invitorLines != null && suggestLines != null)
            {
                var ret = new List<TradeLine>();
                ret.AddRange(invitorLines.ToList());
                foreach (var suggest in suggestLines.Where(suggest => ret.All(t => t.Contact.Email != suggest.Contact.Email)))
                    ret.Add(suggest);
                return ret;
            }
            else if(invitorLines!= null)
                return invitorLines.OrderByDescending(tl => tl.LastActivityTime).ToList();
            else
                return suggestLines.OrderByDescending(tl => tl.LastActivityTime).ToList();
            
        }

        /// <summary>
        /// Refreshes only the line's activity time from the suggestion.
        /// </summary>
        private void UpdateTradeLineFromZalmetoSuggest(TradeLine line, ZalmetoSuggestion suggest)
        {
            line.LastActivityTime = suggest.UpdateTime;
        }

        /// <summary>
        /// A suggestion line is ServerSuggest and CanTrade, and its Count goes into
        /// ReadyforTradedPhotosCount.
        /// </summary>
        private TradeLine GenerateNewTradeLineFromZalmetoSuggest(ZalmetoSuggestion suggest)
        {
            return new TradeLine()
            {
                Contact =
                    new Contact()
                    {
                        Name = suggest.Name,
                        Email = suggest.Email
                    },
                LastActivityTime = suggest.UpdateTime,
                ReadyforTradedPhotosCount = suggest.Count,
                Type = TradeLineType.ServerSuggest,
                State = TradeLineState.CanTrade
            };
        }

        /// <summary>
        /// Only a "PersonalExchange" trade with at least one invitor gives a PeopleWhoSharedWithMe
        /// cluster with the trade's id and title; every other trade gives null.
        /// </summary>
        private Cluster GenerateEventFromTrade(ZalmetoTrade trade)
        {
            if (trade.Type != "PersonalExchange")
                return null;

            if (trade.Invitors != null && trade.Invitors.Count > 0)
            {
                return new Cluster()
                {
                    Id = trade.Id,
                    Type = ClusterType.PeopleWhoSharedWithMe,
                    Title = trade.Title
                };
            }
            return null;
        }

        /// <summary>
        /// Builds the same cluster as GenerateEventFromTrade, under the same conditions.
        /// </summary>
        private Cluster GenerateClusterFromTrade(ZalmetoTrade trade)
        {
            if (trade.Type != "PersonalExchange")
                return null;

            if (trade.Invitors != null && trade.Invitors.Count > 0)
            {
                return new Cluster()
                {
                    Id = trade.Id,
                    Type = ClusterType.PeopleWhoSharedWithMe,
                    Title = trade.Title
                };
            }
            return null;
        }

        /// <summary>
        /// An invitor line is SetupByOtherPeople and CanTrade; a null ContactId becomes an empty
        /// string.
        /// </summary>
        private static TradeLine GenerateNewTradeLineFromZalmetoPeople(ZalmetoSharePeople people)
        {
            return new TradeLine()
            {
                Contact =
                    new Contact()
                    {
                        Name = people.Name,
                        Email = people.Email
                    },
                ContactId = people.ContactId == null ? "" : people.ContactId,
                LastActivityTime = people.UpdateTime,
                ReadyforTradedPhotosCount = people.Count,
                Type = TradeLineType.SetupByOtherPeople,
                State = TradeLineState.CanTrade
            };
        }
	}
}
