/*
 * Keeps one user's session. The profile, server Uri, path, provider and user ids, and version are
 * fixed when the session is built. Every other setting is read from and written to the inherited
 * Store under the property's own name, so renaming a property changes the key its value is kept
 * under. Cookies are kept apart in secure storage, keyed by the store's Id plus a fixed key. Code
 * that needs the session ready awaits WaitUntilInitialized, which resumes once Initialized is set
 * to true. Equality and hashing depend only on Id.
 */
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using System;
using System.Threading;
using System.Threading.Tasks;
using DataLoader = LordaLin.Imms.Utilities.DataLoader;

namespace LordaLin.Imms.Models;

public sealed class UserSession : Settings, IUserSessionData
{
    private const string CookiesKey = "cookies";

    /// <summary>
    /// Throws on a null uri, secureStorage or profile, and on a null, empty or whitespace path; the
    /// ids and the version are stored without any check.
    /// </summary>
    internal UserSession(ISettingStore store, ISecureSessionStorage secureStorage, UserProfile profile, Uri uri, string path,
        long authenticationProviderId, long userId, Version version)
        : base(store)
    {
        ArgumentNullException.ThrowIfNull(uri);
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException(nameof(path));
        }

        this.secureStorage = secureStorage ?? throw new ArgumentNullException(nameof(secureStorage));
        UserProfile = profile ?? throw new ArgumentNullException(nameof(profile));
        Uri = uri;
        Path = path;

        AuthenticationProviderId = authenticationProviderId;
        UserId = userId;
        Version = version;
    }

    /// <summary>
    /// Id comes from the Store rather than from a field, so two sessions over stores with the same
    /// Id compare equal.
    /// </summary>
    public Guid Id => Store.Id;
    public UserProfile UserProfile { get; }
    public Uri Uri { get; }
    public string Path { get; }
    public long AuthenticationProviderId { get; }
    public long UserId { get; }
    public Version Version { get; }

    private readonly ISecureSessionStorage secureStorage;
    private bool initialized;
    /// <summary>
    /// Setting true completes initializedSignal. TrySetResult makes any later true assignment a
    /// no-op for the signal. Setting false afterwards does not reset the signal, so waiters that
    /// have already resumed stay resumed.
    /// </summary>
    public bool Initialized
    {
        get => initialized;
        set
        {
            initialized = value;
            if (initialized)
            {
                initializedSignal.TrySetResult(initialized);
            }
        }
    }

    public bool Resumed { get; set; }

    public string Name
    {
        get => Store.Get<string>(nameof(Name));
        set => Store.Set(nameof(Name), value);
    }

    public string UserName
    {
        get => Store.Get<string>(nameof(UserName));
        set => Store.Set(nameof(UserName), value);
    }

    public DateTime? LastActive
    {
        get => Store.Get<DateTime?>(nameof(LastActive));
        set => Store.Set(nameof(LastActive), value);
    }

    public DateTime? LastDatabaseStatisticsUpdate
    {
        get => Store.Get<DateTime?>(nameof(LastDatabaseStatisticsUpdate));
        set => Store.Set(nameof(LastDatabaseStatisticsUpdate), value);
    }

    public bool HasSynchronized
    {
        get => Store.Get<bool>(nameof(HasSynchronized));
        set => Store.Set(nameof(HasSynchronized), value);
    }

    /// <summary>The server that builds this session's preload database; null when none is set.</summary>
    public Uri? PreloadServerUri
    {
        // The URI is kept as a string and a new Uri is built on each read. A stored string that is
        // not a valid absolute URI makes the getter throw.
        get => Store.Get<string?>(nameof(PreloadServerUri)) is { } uri ? new Uri(uri) : null;
        set => Store.Set(nameof(PreloadServerUri), value?.ToString());
    }

    /// <summary>The preload job started on the preload server, kept so a restart resumes it.</summary>
    public RemotePreloadData? RemotePreloadData
    {
        get => Store.Get<RemotePreloadData?>(nameof(RemotePreloadData));
        set => Store.Set(nameof(RemotePreloadData), value);
    }

    /// <summary>True while a started preload job has not been finished.</summary>
    public bool IsPreloadingData => RemotePreloadData is not null;

    public AuthScheme AuthScheme
    {
        // When no value is stored, this reads as AuthScheme.Default, and DataLoaderType below
        // reads as Contract.
        get => Store.Get<AuthScheme>(nameof(AuthScheme), AuthScheme.Default);
        set => Store.Set(nameof(AuthScheme), value);
    }

    public DataLoader.DataLoaderType DataLoaderType
    {
        get => Store.Get<DataLoader.DataLoaderType>(nameof(DataLoaderType), DataLoader.DataLoaderType.Contract);
        set => Store.Set(nameof(DataLoaderType), value);
    }

    public ContractLoadStorage ContractLoadStorage
    {
        get => Store.Get<ContractLoadStorage>(nameof(ContractLoadStorage));
        set => Store.Set(nameof(ContractLoadStorage), value);
    }

    public ProductionCellLoadStorage ProductionCellLoadStorage
    {
        get => Store.Get<ProductionCellLoadStorage>(nameof(ProductionCellLoadStorage));
        set => Store.Set(nameof(ProductionCellLoadStorage), value);
    }

    public ServerVersionData ServerVersionData
    {
        get => Store.Get<ServerVersionData>(nameof(ServerVersionData));
        set => Store.Set(nameof(ServerVersionData), value);
    }

    public DateTime? InitialUserLoginDateTime
    {
        get => Store.Get<DateTime?>(nameof(InitialUserLoginDateTime));
        set => Store.Set(nameof(InitialUserLoginDateTime), value);
    }

    public DeviceContainerDisplayEvent DeviceContainerDisplayEvent
    {
        get => Store.Get<DeviceContainerDisplayEvent>(nameof(DeviceContainerDisplayEvent));
        set => Store.Set(nameof(DeviceContainerDisplayEvent), value);
    }

    // Dictionary: Key = DeviceContainerId, Value = Timestamp of latest DeviceDetails fetch
    public System.Collections.Generic.Dictionary<long, DateTime> DeviceDetailsRefreshTimestamps
    {
        // When nothing is stored, a fresh empty dictionary is returned that the store does not
        // hold. Entries added to it are kept only if the dictionary is assigned back through the
        // setter. The same applies to the three dictionaries below.
        get => Store.Get<System.Collections.Generic.Dictionary<long, DateTime>>(nameof(DeviceDetailsRefreshTimestamps)) ?? new();
        set => Store.Set(nameof(DeviceDetailsRefreshTimestamps), value);
    }

    // Dictionary: Key = CaseId, Value = Timestamp of latest CaseDetails fetch
    public System.Collections.Generic.Dictionary<long, DateTime> CaseDetailsRefreshTimestamps
    {
        get => Store.Get<System.Collections.Generic.Dictionary<long, DateTime>>(nameof(CaseDetailsRefreshTimestamps)) ?? new();
        set => Store.Set(nameof(CaseDetailsRefreshTimestamps), value);
    }

    // Dictionary: Key = WorkTicketId, Value = Timestamp of latest WorkTicketDetails fetch
    public System.Collections.Generic.Dictionary<long, DateTime> WorkTicketDetailsRefreshTimestamps
    {
        get => Store.Get<System.Collections.Generic.Dictionary<long, DateTime>>(nameof(WorkTicketDetailsRefreshTimestamps)) ?? new();
        set => Store.Set(nameof(WorkTicketDetailsRefreshTimestamps), value);
    }

    // Dictionary: Key = PmTaskId, Value = Timestamp of latest PmTaskDetails fetch
    public System.Collections.Generic.Dictionary<long, DateTime> PmTaskDetailsRefreshTimestamps
    {
        get => Store.Get<System.Collections.Generic.Dictionary<long, DateTime>>(nameof(PmTaskDetailsRefreshTimestamps)) ?? new();
        set => Store.Set(nameof(PmTaskDetailsRefreshTimestamps), value);
    }

    public System.Collections.Generic.ISet<long> CollapsedTaskDescriptionTemplateIds
    {
        // Unlike the dictionaries, this has no fallback, so it reads as whatever Store.Get returns
        // when nothing is saved.
        get => Store.Get<System.Collections.Generic.ISet<long>>(nameof(CollapsedTaskDescriptionTemplateIds));
        set => Store.Set(nameof(CollapsedTaskDescriptionTemplateIds), value);
    }

    public string Message
    {
        get => Store.Get<string>(nameof(Message));
        set => Store.Set(nameof(Message), value);
    }

    /// <summary>
    /// A null, empty or whitespace value deletes the stored cookies instead of saving a blank
    /// entry.
    /// </summary>
    public async Task SetCookiesAsync(string cookies)
    {
        if (!string.IsNullOrWhiteSpace(cookies))
        {
            await secureStorage.SetAsync(Id, CookiesKey, cookies);
        }
        else
        {
            secureStorage.Remove(Id, CookiesKey);
        }
    }

    public Task<string> GetCookiesAsync() => secureStorage.GetAsync(Id, CookiesKey);
    public bool RemoveCookies() => secureStorage.Remove(Id, CookiesKey);


    /// <summary>
    /// RunContinuationsAsynchronously keeps awaiting code from running inline inside the
    /// Initialized setter.
    /// </summary>
    private readonly TaskCompletionSource<bool> initializedSignal = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// Wipes every store setting and the secure cookie entry.
    /// </summary>
    public void Clear()
    {
        Store.Clear();
        RemoveCookies();
    }

    /// <summary>
    /// Returns at once when already initialized. Otherwise it waits for the signal; cancelling ct
    /// ends the wait with OperationCanceledException. The result is re-read afterwards, so it is
    /// false if Initialized was set back to false in between.
    /// </summary>
    public async Task<bool> WaitUntilInitialized(CancellationToken ct = default)
    {
        if (!Initialized)
        {
            await initializedSignal.Task.WaitAsync(ct);
        }
        return Initialized;
    }

    private bool Equals(UserSession other) => Id == other.Id;

    public override bool Equals(object obj) => ReferenceEquals(this, obj) || obj is UserSession other && Equals(other);

    public override int GetHashCode() => Id.GetHashCode();

    /// <summary>
    /// Static and settable, so one value is shared by all sessions; it defaults to this assembly's
    /// version.
    /// </summary>
    public static Version CurrentVersion { get; set; } = typeof(UserSession).Assembly.GetName().Version;
}
