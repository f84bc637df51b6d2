/*
 * Asks the service whether this app id and version need an update, and publishes an UpdateMessage
 * on the messenger when one is found. CheckUpdate maps the reply to an UpdateInfo, and a required
 * upgrade wins over an optional new version. CheckUpdateNow wraps CheckUpdate, catching and
 * logging errors, which makes it suitable as the timer callback. StartPolling creates at most one
 * timer.
 */
using System;
using System.Threading;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.Logging;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Repositories.Messages;

namespace Zalmeto.Core.Plugins.UpdateManager
{
    public class UpdateManager : IUpdateManager
    {
        /// <summary>
        /// One hour in milliseconds: 60 × 60 × 1000 = 3,600,000.
        /// </summary>
        private const int PollPeriod = 60 * 60 * 1000;
        private readonly IZalmetoService _zalmeto;
        private readonly IConfiguration _config;
        private readonly IMvxMessenger _messenger;
        private readonly ILogger _logger;
        /// <summary>
        /// Kept in a field so the timer stays referenced and keeps firing; null until StartPolling.
        /// </summary>
        private Timer _timer;

        public UpdateManager(IZalmetoService zalmeto, IConfiguration config, IMvxMessenger messenger, ILogger logger)
        {
            _zalmeto = zalmeto;
            _config = config;
            _messenger = messenger;
            _logger = logger;
        }

        public UpdateInfo CheckUpdate()
        {
            var status = _zalmeto.CheckUpdateVersion(_config.AppId, _config.AppVer);
            if (status == null)
                return null;
            // A reply that flags both a forced and an optional update yields Critical only; a null
            // download link becomes an empty string.
            if (status.mustupgrade != null && IsYes(status.mustupgrade.must))
                return new UpdateInfo(UpdateType.Critical, status.mustupgrade.download_link ?? "", status.mustupgrade.prompt_message);
            if (status.hasnewversion != null && IsYes(status.hasnewversion.hasnew))
                return new UpdateInfo(UpdateType.Minor, status.hasnewversion.download_link ?? "", status.hasnewversion.prompt_message);
            // Null covers both a missing reply and a reply with no update.
            return null;
        }

        // Checks once an hour; the splash screen has already checked at start.
        public void StartPolling()
        {
            lock (this)
            {
                if (_timer == null)
                    _timer = new Timer(s => CheckUpdateNow(), null, PollPeriod, PollPeriod);
            }
        }

        public void CheckUpdateNow()
        {
            try
            {
                var info = CheckUpdate();
                if (info != null)
                    _messenger.Publish(new UpdateMessage(this, info));
            }
            catch (Exception e)
            {
                _logger.Error("UpdateManager: update check failed ({0})", e.Message);
            }
        }

        private static bool IsYes(string value)
        {
            // Only the text "true", in any letter case, counts; null, "1" or "yes" do not.
            return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
