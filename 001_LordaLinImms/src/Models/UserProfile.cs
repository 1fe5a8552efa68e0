#nullable enable
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Text;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Models;

public sealed class UserProfile : Settings
{
    private const string MetadataFile = ".metadata";

    private readonly ILogger logger = Logging.GetLogger<UserProfile>();

    private readonly ISecureSessionStorage secureStorage;

    private volatile IImmutableSet<UserSession> sessions
        = ImmutableHashSet<UserSession>.Empty;

    internal UserProfile(
        ISettingStore store,
        ISecureSessionStorage secureStorage,
        string name,
        string path): base(store)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException(nameof(name));

        if (string.IsNullOrWhiteSpace(path))
            throw new ArgumentException(nameof(path));

        ArgumentNullException.ThrowIfNull(secureStorage);

        this.secureStorage = secureStorage;
        Name = name;
        Path = path;
    }

    public Guid Id
    {
        get { return Store.Id; }
    }

    public string Name { get; }

    public string Path { get; }

    public IEnumerable<UserSession> Sessions
    {
        get { return sessions; }
    }

    public DateTime? LastActive
    {
        get { return Store.Get<DateTime?>(nameof(LastActive), default); }

        set { Store.Set(nameof(LastActive), value); }
    }

    public bool LastSessionCrashed
    {
        get { return Store.Get(nameof(LastSessionCrashed), false); }

        set { Store.Set(nameof(LastSessionCrashed), value); }
    }

    public CrashLog? LastSessionCrashLog
    {
        get { return Store.Get<CrashLog?>(nameof(LastSessionCrashLog), null); }

        set { Store.Set(nameof(LastSessionCrashLog), value); }
    }

    public bool HasDisplayedRulesOfBehavior
    {
        get { return Store.Get(nameof(HasDisplayedRulesOfBehavior), false); }

        set { Store.Set(nameof(HasDisplayedRulesOfBehavior), value); }
    }

    public UserSession NewSession(Uri uri, long authenticationProviderId, long userId, Guid sessionId = default)
    {
        ArgumentNullException.ThrowIfNull(uri);

        // One session per Uri, provider and user; a repeat call returns the existing one and
        // ignores sessionId.
        var session = sessions.FirstOrDefault(it => it.Uri == uri && it.AuthenticationProviderId == authenticationProviderId && it.UserId == userId);

        if (session is not null)
            return session;

        // A default sessionId means a new Guid is generated.
        var id = sessionId != default ? sessionId : Guid.NewGuid();
        var basePath = System.IO.Path.Combine(Path, id.ToString());
        Directory.CreateDirectory(basePath);
        var version = UserSession.CurrentVersion;
        var metadata = SimpleCoreJsonSerializer.Serialize(new Dictionary<string, string>
        {
            { nameof(UserSession.Uri), uri.ToString() },
            { nameof(UserSession.AuthenticationProviderId), authenticationProviderId.ToString(CultureInfo.InvariantCulture) },
            { nameof(UserSession.UserId), userId.ToString(CultureInfo.InvariantCulture) },
            { nameof(UserSession.Version) ,version?.ToString()! },
        });
        File.WriteAllText(System.IO.Path.Combine(basePath, MetadataFile), metadata, encoding: Encoding.UTF8);
        session = new UserSession(Store.Factory.GetStore(id), secureStorage, this, uri, basePath, authenticationProviderId, userId, version);
        // Property change events wrap the swap so bound views see the list before and after.
        RaisePropertyChanging(nameof(Sessions));
        sessions = sessions.Add(session);
        RaisePropertyChanged(nameof(Sessions));
        return session;
    }

    public bool DeleteSession(Guid id)
    {
        var session = sessions.FirstOrDefault(it => it.Id == id);

        if (session is null)
            return false;

        // The session data is cleared first; a folder that cannot be deleted is only logged and
        // the session is still removed.
        session.Clear();

        void DeletePath()
        {
            try
            {
                if (Directory.Exists(session.Path) && !session.Path.SafeDeleteDirectory())
                    logger.LogWarning("Failed to delete session directory {SessionPath}", session.Path);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Failed to delete session directory {SessionPath}", session.Path);
            }
        }

        DeletePath();

        RaisePropertyChanging(nameof(Sessions));
        sessions = sessions.Remove(session);
        RaisePropertyChanged(nameof(Sessions));

        return true;
    }

    public void ReloadSessions()
    {
        var sessions =
            Directory
                .GetDirectories(Path)
                .Select(it => Guid.TryParse(System.IO.Path.GetFileName(it), out var id) ? id : default)
                .Where(it => it != default)
                .ToArray()
                .Select(LoadSession)
                .Where(it => it != null)
                .Where(it => it!.Version == null || UserSession.CurrentVersion == null || UserSession.CurrentVersion >= it.Version)
                .ToImmutableHashSet();

        RaisePropertyChanging(nameof(Sessions));
        this.sessions = sessions!;
        RaisePropertyChanged(nameof(Sessions));
    }

    private UserSession? LoadSession(Guid id)
    {
        var path = System.IO.Path.Combine(Path, id.ToString());

        try
        {
            var metadata =
                SimpleCoreJsonSerializer
                    .Deserialize<Dictionary<string, string>>(File.ReadAllText(System.IO.Path.Combine(path, MetadataFile)));

            var uri = new Uri(metadata[nameof(UserSession.Uri)]);
            var providerId = long.Parse(metadata[nameof(UserSession.AuthenticationProviderId)], CultureInfo.InvariantCulture);
            var userId = long.Parse(metadata[nameof(UserSession.UserId)], CultureInfo.InvariantCulture);

            var version =
                metadata.TryGetValue(nameof(UserSession.Version), out var temp) ? Version.Parse(temp) : UserSession.CurrentVersion;

            return new UserSession(Store.Factory.GetStore(id), secureStorage, this, uri, path, providerId, userId, version);
        }

        catch (Exception ex)
        {
            // Any unreadable session folder is deleted, unlike profiles, which are only skipped.
            logger.LogError(ex, "Unable to load session from: {Path}", Path);
            try
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, recursive: true);
            }
            catch (Exception inner)
            {
                ExceptionHandler.OnIgnoredException(inner);
            }

            return null;
        }
    }

    /// <summary>
    /// Profiles are equal when their Ids match, which is how the profile sets find them by Id.
    /// </summary>
    private bool Equals(UserProfile other)
    {
        return Id == other.Id;
    }

    public override bool Equals(object? obj)
    {
        return ReferenceEquals(this, obj) || obj is UserProfile other && Equals(other);
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }
}
