/*
 * Sends Google Analytics Measurement Protocol hits, each from a background task. Each public send
 * method builds a small parameter dictionary (hit type, document path, event fields) and hands it
 * to SendGeneralAnalyticsRequest. That method merges the base parameters, the caller's parameters,
 * server-supplied user attributes and a random z value, then posts them through Client. Server
 * attributes are cached in _zalmetoServerParas and fetched again when the cache is empty or more
 * than 120 minutes have passed. AnalyticsService layers a current page path on top, prefixing each
 * page action or event with it and sending nothing until a page is entered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cirrious.MvvmCross.Plugins.Network.Rest;
using Newtonsoft.Json;
using System.IO;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Cirrious.MvvmCross.Plugins.File;
using Zalmeto.Core.Plugins.Logging;

namespace Zalmeto.Core.Plugins.Analytics
{
    public class GaAnalyticsService: IGaAnalyticsService
    {
        //all url parameters are defined here ---Google Universal Analytics Measurement requests
        //http://www.google-analytics.com/collect
        const string _urlAnalytics = "http://www.google-analytics.com/collect";

        //Google Analytics base parameters which are need for every analytics request
        private Dictionary<string, object> _baseParas;

        //Google Analytics parameters comes from the zalmeto server

        private Dictionary<string, object> _zalmetoServerParas;

        //Zalmeto Service used to get app user's information

        private IZalmetoService _service;

        /// <summary>
        /// Starts at DateTime.MinValue, so the first NeedRefresh call sees a huge gap and
        /// refreshes.
        /// </summary>
        private DateTime _lastDateTime;

        /// <summary>
        /// Created in the constructor and used by every send, so replacing it redirects all later
        /// hits.
        /// </summary>
        public HttpClient Client { get; set; }
        public GaAnalyticsService(IConfiguration config, IZalmetoService service, ILogger logger, IMvxFileStore fileStore)
        {
            this.Client = new HttpClient(logger, fileStore);
            string deviceId = config.DeviceId;
            _service = service;
            _zalmetoServerParas = new Dictionary<string, object>();
            // Device id and tracking id are copied from config once here, so later config changes
            // are not picked up.
            _baseParas = new Dictionary<string, object>()
            {   
                //v 1	Yes	Version.                  
                {"v",1}, 
                //tid	Yes	Tracking ID / Web Property ID. The format is UA-XXXX-Y.
                 {"tid",config.GoogleAnalyticsTrackingID},               
                //cid	Yes   Client ID. This anonymously identifies a particular user, device, or browser instance. 
                { "cid", deviceId },
                //dh     Document hostname. The hostname from which content was hosted.
                { "dh", "desktop-pc.photos.example" }
            };
        }

        /// <summary>
        /// Fixed event hit with category button and action play; the path is the only input.
        /// </summary>
        public void SendEventAnalyticsRequest(string pageurl)
        {
            Task.Factory.StartNew(() =>
                {
                    Dictionary<string, object> para=new Dictionary<string,object>();
                    para.Add("t", "event");    
                    //dp	    Document Path. 
                    para.Add("dp",pageurl);
                    //button
                    para.Add("ec","button");
                    //play
                    para.Add("ea","play");   
                    SendGeneralAnalyticsRequest(para);
                   
                });
        }

        public void SendEventAnalyticsRequest(string pageurl, string eventCategory, string eventAction)
        {
            Task.Factory.StartNew(() =>
                {   
                    // Null or empty category and action fall back to button and play, the same
                    // values the overload above always sends.
                    if (String.IsNullOrEmpty(eventCategory)) eventCategory = "button";
                    if (String.IsNullOrEmpty(eventAction)) eventAction = "play";
                   
                    Dictionary<string, object> para = new Dictionary<string, object>();
                    para.Add("t", "event");
                    //dp	    Document Path. 
                    para.Add("dp", pageurl);
                    para.Add("ec", eventCategory);
                    para.Add("ea", eventAction);
                    SendGeneralAnalyticsRequest(para);
                });

        }

        public void SendPageviewAnalyticsRequest(string pageurl)
        {
            Task.Factory.StartNew(() =>
                {
                    Dictionary<string, object> para = new Dictionary<string, object>();
                    para.Add("t", "pageview");
                    //dp	    Document Path. 
                    para.Add("dp", pageurl);
                    SendGeneralAnalyticsRequest(para);
                });
        }

        /// <summary>
        /// Unlike the other senders, this builds the dictionary on the calling thread. A null
        /// parmName throws here before any task starts, and so does a parmName of t or dp.
        /// </summary>
        public void SendPageviewAnalyticsRequest(string pageurl, string parmName, string parmValue)
        {
            Dictionary<string, object> para = new Dictionary<string, object>();
            para.Add("t", "pageview");
            //dp	    Document Path. 
            para.Add("dp", pageurl);
            para.Add(parmName, parmValue);
            Task.Factory.StartNew(() =>
            {
                SendGeneralAnalyticsRequest(para);
            });
        }


        /// <summary>
        /// The caller's dictionary is read later on the background task, so it must not be changed
        /// until the send has copied it.
        /// </summary>
        public void SendCustomisedAnalyticsRequest(Dictionary<string, object> parameters)
        {
            Task.Factory.StartNew(() =>
                {
                    SendGeneralAnalyticsRequest(parameters);
                });
        }

        /// <summary>
        /// The argument is cast to Dictionary&lt;string, object&gt;, and any other type throws
        /// inside the task. Keys are merged base first, then caller, then server, all with Add. Any
        /// key repeated across these sources, such as a caller passing v or cid, throws
        /// ArgumentException and the hit is not sent.
        /// </summary>
        private void SendGeneralAnalyticsRequest(object paras)
        {
            Random r = new Random();
            // z is a random value from 0 to 89999 and serves as the Measurement Protocol cache
            // buster.
            int i = r.Next(90000);
            Dictionary<string, object> paraDictionary = new Dictionary<string, object>(_baseParas);
            AddDictionary(paraDictionary, (Dictionary<string, object>)paras);
            // The server fetch is synchronous, so it runs on this background thread before the
            // merge.
            GetServerData();
            // Locked so a refresh from a concurrent send cannot clear the cache partway through
            // the copy.
            lock (_zalmetoServerParas)
                AddDictionary(paraDictionary, this._zalmetoServerParas);
            paraDictionary.Add("z", i);
            
            MvxWwwFormRestRequest<string> request = 
                new MvxWwwFormRestRequest<string>(_urlAnalytics, "POST", "application/json", null){Parameters = paraDictionary};
            Client.MakeRequest(request);
        } 
        /// <summary>
        /// Refetches when NeedRefresh reports more than 120 minutes since the last refresh, or when
        /// the cache is empty. The fetch runs under the cache lock, so concurrent sends wait for
        /// it.
        /// </summary>
        private void GetServerData()
        {
            if (NeedRefresh() || _zalmetoServerParas == null || _zalmetoServerParas.Count == 0)
            {
                lock (_zalmetoServerParas)
                {
                    var temp = _service.FetchAnalyticsCrossPlatformData();
                    // A null result keeps the previous values. If the cache was empty, the next
                    // send tries the fetch again.
                    if (temp != null)
                    {
                        _zalmetoServerParas.Clear();
                        // The first four attributes are stored twice, under a readable name and as
                        // custom dimensions cd1 to cd4. The session and share totals get only the
                        // readable name.
                        if (temp.account_age != null)
                        {
                            _zalmetoServerParas.Add("account-age", temp.account_age);
                            _zalmetoServerParas.Add("cd1", temp.account_age);
                        }
                        if (temp.campaign_source != null)
                        {
                            _zalmetoServerParas.Add("campaign-source", temp.campaign_source);
                            _zalmetoServerParas.Add("cd2", temp.campaign_source);
                        }
                        if (temp.last_activity != null)
                        {
                            _zalmetoServerParas.Add("last-activity", temp.last_activity);
                            _zalmetoServerParas.Add("cd3", temp.last_activity);
                        }
                        if (temp.total_connections != null)
                        {
                            _zalmetoServerParas.Add("total-connections", temp.total_connections);
                            _zalmetoServerParas.Add("cd4", temp.total_connections);
                        }
                        if (temp.total_sessions != null)
                            _zalmetoServerParas.Add("total-sessions", temp.total_sessions);
                        if (temp.total_shares_received != null)
                            _zalmetoServerParas.Add("total-shares-received", temp.total_shares_received);
                        if (temp.total_shares_sent != null)
                            _zalmetoServerParas.Add("total-shares-sent", temp.total_shares_sent);
                        if (temp.total_shares_sent_and_received != null)
                            _zalmetoServerParas.Add("total-shares-sent-and-received", temp.total_shares_sent_and_received);
                    }

                    
                }
            }           
        }
        #region Help Mothed
        /// <summary>
        /// Counts whole minutes since _lastDateTime from days, hours and minutes, dropping seconds.
        /// A gap of 2 h 0 min 59 s gives 120, which is not over 120, so there is no refresh; 2 h 1
        /// min gives 121 and a refresh. On true it also moves _lastDateTime to now, so the next
        /// window starts even if the fetch then returns null.
        /// </summary>
        bool NeedRefresh()
        {
            DateTime currentDateTime = DateTime.Now;
            bool needRefresh = true;
            long totalMinutes = 0;   
            TimeSpan ts = currentDateTime.Subtract(this._lastDateTime);
            totalMinutes += ts.Days * 1440 + ts.Hours * 60 + ts.Minutes;

            if (totalMinutes > 120)
            {
                _lastDateTime = currentDateTime;
                return needRefresh;
            }
            else
                return !needRefresh;           
        }

        /// <summary>
        /// Copies dic2's entries into dic1 with Add, so a duplicate key throws; a null dic2 adds
        /// nothing.
        /// </summary>
        private void AddDictionary(Dictionary<string, object> dic1, Dictionary<string, object> dic2)
        {
            if (dic1 == null)
                dic1 = new Dictionary<string, object>();
            if (dic2 != null)
            {
                foreach (var item in dic2)
                    dic1.Add(item.Key, item.Value);
            }
        }
        #endregion

    }

    /// <summary>
    /// Holds a current page path and prefixes every page action or event with it; nothing is sent
    /// until EnterPage sets a non-empty page.
    /// </summary>
    public class AnalyticsService:GaAnalyticsService,IAnalyticsService
    {
        private string _current_page;
        public AnalyticsService(IConfiguration config, IZalmetoService service, ILogger logger, IMvxFileStore fileStore)           
            : base(config, service, logger, fileStore)           
        {
        
        }

        /// <summary>
        /// Replaces the whole path, dropping any sub-pages added before.
        /// </summary>
        public void EnterPage(string page)
        {
            _current_page = page;
        }

        /// <summary>
        /// Appends with a slash, so calls nest: EnterPage("photos") then EnterSubPage("album")
        /// gives photos/album. Ignored while no page is set.
        /// </summary>
        public void EnterSubPage(string subPage)
        {
            if(!String.IsNullOrEmpty(_current_page))
            {
                _current_page = _current_page + "/" + subPage;
            }
        }

        /// <summary>
        /// With the path photos/album and the action share, this sends a pageview for
        /// photos/album/share.
        /// </summary>
        public void FirePageAction(string pageActionUrl)
        {
            if (!String.IsNullOrEmpty(_current_page))
            {
                this.SendPageviewAnalyticsRequest(_current_page + "/" + pageActionUrl);
            }
        }

        /// <summary>
        /// The extra name and value go straight into the hit, so the key rules of the base overload
        /// apply.
        /// </summary>
        public void FirePageAction(string pageActionUrl, string parmName, string parmValue)
        {
            if(!String.IsNullOrEmpty(_current_page))
            {
                this.SendPageviewAnalyticsRequest(_current_page + "/" + pageActionUrl, parmName, parmValue);
            }
        }

        /// <summary>
        /// An empty category or action becomes button or play in the base method.
        /// </summary>
        public void FireEventAction(string eventActionUrl, string eventCategory, string eventAction)
        {
            if(!String.IsNullOrEmpty(_current_page))
            {
                this.SendEventAnalyticsRequest(_current_page + "/" + eventActionUrl, eventCategory, eventAction);
            }
        }
    }
}
