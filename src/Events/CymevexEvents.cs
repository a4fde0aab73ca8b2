/*
 * Process-wide event hub through which handlers subscribe to content downloading and downloaded
 * notifications and can cancel the action. Handlers are kept in an EventHandlerList keyed by one
 * object per event name, created on first use, so add, remove and raise all reach the same entry.
 * The container is told to take the instance from the Instance property, so injected and static
 * uses share one object until it is disposed.
 */
using System;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Collections.Generic;
using EPiServer.Logging;
using EPiServer.ServiceLocation;
using EPiServer.Core;
using Cymevex.Alto.Plugins.Optimizely.Models;

namespace Cymevex.Alto.Plugins.Optimizely.Events
{
    [ServiceConfiguration(typeof(CymevexEvents), FactoryMember = "Instance", Lifecycle = ServiceInstanceScope.Default)]
    public class CymevexEvents : IDisposable
    {
        private readonly ILogger _logger = LogManager.GetLogger(typeof(CymevexEvents));
        private EventHandlerList _events = new EventHandlerList();
        private static readonly object KeyLock = new ();
        /// <summary>
        /// Maps event names to key objects; lookups run outside the lock, which the concurrent
        /// dictionary allows, and only the creation of a key is locked.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _eventKeys = new ();

        public const string ContentDownloadedEvent = "ContentDownloadedEvent";
        public const string ContentDownloadingEvent = "ContentDownloadingEvent";


        /// <summary>
        /// After Dispose the list is null, so subscribing, unsubscribing and raising all throw
        /// ObjectDisposedException.
        /// </summary>
        private EventHandlerList Events
        {
            get
            {
                if (_events == null)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }
                return _events;
            }
        }

        private object GetEventKey(string stringKey)
        {
            if (!_eventKeys.TryGetValue(stringKey, out var key))
            {
                lock (KeyLock)
                {
                    // The second lookup inside the lock stops two threads from creating different
                    // keys for the same name, which would split that event's handlers.
                    if (!_eventKeys.TryGetValue(stringKey, out key))
                    {
                        key = new();
                        _eventKeys[stringKey] = key;
                    }
                }
            }
            return key;
        }

        private static CymevexEvents _instance = null;

        /// <summary>
        /// Gets the singleton instance of the CymevexEvents class.
        /// </summary>
        public static CymevexEvents Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (KeyLock)
                    {
                        // The re-check inside the lock keeps two racing threads from each creating
                        // an instance.
                        if (_instance == null)
                        {
                            _instance = new CymevexEvents();
                        }
                    }
                }
                return _instance;
            }
        }

        public event EventHandler<CymevexContentEventArgs> OnContentDownloaded
        {
            add 
            {
                Events.AddHandler(GetEventKey(ContentDownloadedEvent), value);
            }
            remove 
            { 
                Events.RemoveHandler(GetEventKey(ContentDownloadedEvent), value); 
            }
        }

        public event EventHandler<CymevexContentEventArgs> OnContentDownloading
        {
            add
            {
                Events.AddHandler(GetEventKey(ContentDownloadingEvent), value);
            }
            remove
            {
                Events.RemoveHandler(GetEventKey(ContentDownloadingEvent), value);
            }
        }

        internal virtual bool RaiseCymevexEvent(string cymevexEventsName, object sender, CymevexContentEventArgs eventArgs)
        {
            // The stored delegate combines all subscribers for the name, and each runs with the
            // same arguments.
            EventHandler<CymevexContentEventArgs> handler = Events[GetEventKey(cymevexEventsName)] as EventHandler<CymevexContentEventArgs>;
            if (handler != null) _logger.Information($"RaiseCymevexEvent: {cymevexEventsName} {handler.Method.Name}");
            handler?.Invoke(sender, eventArgs);

            // Returns true when no handler exists or no handler left CancelAction set, and false
            // when the action should be cancelled.
            return !eventArgs.CancelAction;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            if (_events != null)
            {
                _events.Dispose();
                _events = null;
            }

            // Only the current singleton clears _instance, so the next Instance call creates a
            // fresh hub; any other instance just releases its list.
            if (this != _instance)
            {
                return;
            }

            _instance = null;
        }
    }

    /// <summary>
    /// Provides additional data relevant to Cymevex operations.
    /// </summary>
    public class CymevexContentEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the associated content data, which must implement <see cref="IContent"/>.
        /// </summary>
        public IContent Content { get; set; }

        /// <summary>
        /// Gets or sets the associated Cymevex asset.
        /// </summary>
        public ICymevexAsset CymevexAsset { get; set; }

        /// <summary>
        /// Gets or sets whether the event action should be canceled.
        /// </summary>
        public bool CancelAction { get; set; }

        /// <summary>
        /// Gets or sets additional details on the <see cref="CancelAction"/> of an event.
        /// </summary>
        public string CancelReason { get; set; } = string.Empty;
    }
}
