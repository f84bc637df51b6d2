/*
 * Producers only Add to Collection and never wait on listeners, because the constructor starts the
 * consuming thread. It is a background thread, so it does not keep the process alive. For each
 * message the listener list is copied under the lock, so Listen may run during delivery; a
 * listener added then receives messages from the next one on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Zalmeto.Core.Plugins.Logging;
using Zalmeto.Core.Repositories.Messages;

namespace Zalmeto.Core.Plugins.PhotoItemListener
{
    // Hands every PhotoItemUpdateMessage that the repositories add to Collection to each registered
    // listener, in order, on one background thread.
    public class PhotoItemListener : IPhotoItemListener
    {
        private readonly ILogger _logger;
        private readonly List<IPhotoNotification> _listeners = new List<IPhotoNotification>();

        public PhotoItemListener(ILogger logger)
        {
            _logger = logger;
            Collection = new BlockingCollection<PhotoItemUpdateMessage>();
            new Thread(Pump) { IsBackground = true, Name = "PhotoItemListener" }.Start();
        }

        public BlockingCollection<PhotoItemUpdateMessage> Collection { get; private set; }

        public void Listen(IPhotoNotification obj)
        {
            lock (_listeners)
            {
                // Registering the same listener again is ignored, so no listener gets a message
                // twice.
                if (!_listeners.Contains(obj))
                    _listeners.Add(obj);
            }
        }

        private void Pump()
        {
            // Blocks while the queue is empty and hands messages on in the order they were added.
            foreach (var item in Collection.GetConsumingEnumerable())
            {
                IPhotoNotification[] listeners;
                lock (_listeners)
                {
                    listeners = _listeners.ToArray();
                }
                foreach (var listener in listeners)
                {
                    try
                    {
                        listener.NotifyPhotoOperation(item);
                    }
                    catch (Exception e)
                    {
                        _logger.Error("PhotoItemListener: {0} failed ({1})", listener.GetType().Name, e);
                    }
                }
            }
        }
    }
}
