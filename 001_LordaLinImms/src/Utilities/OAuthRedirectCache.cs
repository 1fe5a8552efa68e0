namespace LordaLin.Imms.Utilities;

/// <summary>
/// Bounded-time handoff of OIDC callback URLs that arrive before the waiting browser is
/// registered.
///
/// Single-consumer by design: a consumer reads the callback and calls <see cref="Clear"/>
/// so stale state cannot corrupt a later login.
///
/// Entries expire after <see cref="ExpiryTicks"/> so an old callback cannot be replayed
/// to a fresh invocation.
/// </summary>
public static class OAuthRedirectCache
{
    /// <summary>
    /// Save, TryGet and Clear can run on different threads, so the URI and its timestamp are always
    /// read and written together under this lock.
    /// </summary>
    private static readonly Lock SyncLock = new();
    /// <summary>
    /// 60 seconds; e.g. a callback saved at 10:00:00 is still returned at 10:00:59 and discarded at
    /// 10:01:01.
    /// </summary>
    private static readonly long ExpiryTicks = TimeSpan.FromSeconds(60).Ticks;
    private static Uri? cachedUri;
    private static long cachedAtTicks;

    /// <summary>
    /// A null argument is ignored and leaves any earlier entry in place; a new URI overwrites the
    /// old one, so only the latest callback is kept.
    /// </summary>
    public static void Save(Uri? redirectUri)
    {
        if (redirectUri is null)
        {
            return;
        }

        lock (SyncLock)
        {
            cachedUri = redirectUri;
            cachedAtTicks = DateTime.UtcNow.Ticks;
        }
    }

    public static bool TryGet(out Uri? redirectUri)
    {
        lock (SyncLock)
        {
            if (cachedUri is null)
            {
                redirectUri = null;
                return false;
            }

            // DateTime.UtcNow is not monotonic; a clock set back gives a negative age, which
            // counts as fresh.
            var ageTicks = DateTime.UtcNow.Ticks - cachedAtTicks;

            // Stale callback; discard rather than replay it to a new invocation.
            if (ageTicks > ExpiryTicks)
            {
                cachedUri = null;
                redirectUri = null;
                return false;
            }

            redirectUri = cachedUri;
            return true;
        }
    }

    public static void Clear()
    {
        lock (SyncLock)
        {
            // The timestamp is left as is; it only matters once a later Save sets both fields
            // again.
            cachedUri = null;
        }
    }
}
