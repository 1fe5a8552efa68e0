/*
 * Buffers incoming URIs until a handler subscribes, then hands over only the most recent one. Add
 * enqueues a URI while the attached flag is false and raises UriReceived either way. Adding a
 * handler sets the flag and drains the queue, delivering just the last URI drained. Removing a
 * handler clears the flag, so later URIs are buffered again.
 */
using System.Collections.Concurrent;

namespace LordaLin.Imms.Utilities.AppRouter;

public class AppUriHandlerEventArgs : EventArgs
{
    public Uri Uri { get; init; }
}

public sealed class AppUriHandler : IAppUriHandler
{
    private readonly ConcurrentQueue<Uri> queue = new();
    private bool isEventHandlerAttached;
    private event EventHandler<AppUriHandlerEventArgs> UriReceived;

    public void AddUriReceivedEventHandler(EventHandler<AppUriHandlerEventArgs> uriReceived)
    {
        ArgumentNullException.ThrowIfNull(uriReceived);

        UriReceived += uriReceived;
        isEventHandlerAttached = true;
        PurgeQueueAndSendLastUri();
    }

    public void RemoveUriReceivedEventHandler(EventHandler<AppUriHandlerEventArgs> uriReceived)
    {
        ArgumentNullException.ThrowIfNull(uriReceived);
        UriReceived -= uriReceived;
        isEventHandlerAttached = false;
    }

    public void Add(Uri uri)
    {
        ArgumentNullException.ThrowIfNull(uri);

        if (!isEventHandlerAttached)
        {
            queue.Enqueue(uri);
        }

        UriReceived?.Invoke(this, new AppUriHandlerEventArgs {Uri = uri});
    }

    /// <summary>
    ///     To prevent processing old uris or uris that came in before the event handlers were subscribed, we need to purge and
    ///     only take the last one
    /// </summary>
    private void PurgeQueueAndSendLastUri()
    {
        Uri uri = null;

        // Draining keeps only the newest item: with a, b and c queued, the loop ends holding c,
        // and a and b are discarded.
        while (queue.TryDequeue(out var lastUri))
        {
            uri = lastUri;
        }

        if (uri == null)
        {
            return;
        }

        UriReceived?.Invoke(this, new AppUriHandlerEventArgs {Uri = uri});
    }
}
