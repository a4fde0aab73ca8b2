namespace Cymevex.Alto.Plugins.Optimizely.Events;

/// <summary>
/// Names of the events raised through CymevexEvents; each name is the event's key there.
/// </summary>
public enum EventType
{
    ContentDownloadingEvent,
    ContentDownloadedEvent
}
