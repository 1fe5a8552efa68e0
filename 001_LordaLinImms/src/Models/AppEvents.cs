/*
 * Defines the messages the app passes around as IAppEvent: network and server status, session and
 * authentication steps, data context setup, data synchronization, settings changes and a request
 * to show a device container. Many carry nothing and signal only by their type. Network events and
 * AuthenticationRequiredEvent carry an Interactive flag that defaults to true. Session events
 * share the UserSession they concern through SessionEvent.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Client;
using LordaLin.Imms.Utilities;
using DataLoader = LordaLin.Imms.Utilities.DataLoader;

// ReSharper disable once CheckNamespace
namespace LordaLin.Imms.Models;

/// <summary>
/// Common base of the network events, so one Interactive flag is shared by available, unavailable
/// and compatibility events.
/// </summary>
public abstract class NetworkStatusEvent : IAppEvent
{
    #region Properties

    public bool Interactive { get; }

    #endregion

    #region Constructors

    protected NetworkStatusEvent(bool interactive = true)
    {
        Interactive = interactive;
    }

    #endregion
}

public sealed class NetworkUnavailableEvent : NetworkStatusEvent
{
    #region Constructors

    public NetworkUnavailableEvent(bool interactive = true) : base(interactive)
    {
    }

    #endregion
}

public sealed class NetworkAvailableEvent : NetworkStatusEvent
{
    #region Constructors

    public NetworkAvailableEvent(bool interactive = true) : base(interactive)
    {
    }

    #endregion
}

/// <summary>
/// Also carries the result of the server compatibility check.
/// </summary>
public sealed class ServerCompatibilityEvent : NetworkStatusEvent
{
    #region Properties

    public ServerCompatibilityResult CompatibilityResult { get; }

    #endregion

    #region Constructors

    public ServerCompatibilityEvent(ServerCompatibilityResult compatibilityResult, bool interactive = true) :
        base(interactive)
    {
        CompatibilityResult = compatibilityResult;
    }

    #endregion
}

/// <summary>
/// Base for events about one user session; the session is stored as given, null included.
/// </summary>
public abstract class SessionEvent : IAppEvent
{
    #region Properties

    public UserSession Session { get; }

    #endregion

    #region Constructors

    protected SessionEvent(UserSession session)
    {
        Session = session;
    }

    #endregion
}

public sealed class SessionInitiatedEvent : SessionEvent
{
    #region Constructors

    public SessionInitiatedEvent(UserSession session) : base(session)
    {
    }

    #endregion
}

public sealed class SessionTerminatedEvent : SessionEvent
{
    #region Constructors

    public SessionTerminatedEvent(UserSession session) : base(session)
    {
    }

    #endregion
}

/// <summary>
/// Has its own Interactive flag because it derives from SessionEvent, not NetworkStatusEvent.
/// </summary>
public sealed class AuthenticationRequiredEvent : SessionEvent
{
    #region Properties

    public bool Interactive { get; }

    #endregion

    #region Constructors

    public AuthenticationRequiredEvent(UserSession session, bool interactive = true) : base(session)
    {
        Interactive = interactive;
    }

    #endregion
}

public sealed class AuthenticationCompletedEvent : SessionEvent
{
    #region Constructors

    public AuthenticationCompletedEvent(UserSession session) : base(session)
    {
    }

    #endregion
}

public sealed class ReAuthenticationCanceledEvent : SessionEvent
{
    #region Constructors

    public ReAuthenticationCanceledEvent(UserSession session) : base(session)
    {
    }

    #endregion
}

public sealed class DataContextInitializationStartedEvent : SessionEvent
{
    #region Constructors

    public DataContextInitializationStartedEvent(UserSession session) : base(session)
    {
    }

    #endregion
}

public sealed class DataContextInitializationCompletedEvent : SessionEvent
{
    #region Constructors

    public DataContextInitializationCompletedEvent(UserSession session) : base(session)
    {
    }

    #endregion
}

/// <summary>
/// Tells listeners which data loader type the synchronization starting now belongs to.
/// </summary>
public sealed class BeginDataSynchronizationEvent : IAppEvent
{
    #region Constructors

    public BeginDataSynchronizationEvent(DataLoader.DataLoaderType dataLoaderType)
    {
        DataLoaderType = dataLoaderType;
    }

    #endregion

    #region Properties

    public DataLoader.DataLoaderType DataLoaderType { get; }

    #endregion
}

/// <summary>
/// Carries no data; the event type alone marks a finished synchronization.
/// </summary>
public sealed class DataSynchronizedEvent : IAppEvent
{
    #region Constructors

    public DataSynchronizedEvent()
    {
    }

    #endregion
}

/// <summary>
/// The changed keys are required: a null set throws ArgumentNullException.
/// </summary>
public sealed class SettingsChangedEvent : IAppEvent
{
    #region Constructors

    public SettingsChangedEvent(IImmutableSet<string> changedSettingKeys)
    {
        ChangedSettingKeys = changedSettingKeys ?? throw new ArgumentNullException(nameof(changedSettingKeys));
    }

    #endregion

    #region Properties

    public IImmutableSet<string> ChangedSettingKeys { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Membership is decided by the immutable set's own comparer, so key casing counts only if that
    /// comparer says so.
    /// </summary>
    public bool HasChanged(string settingKey)
    {
        return ChangedSettingKeys.Contains(settingKey);
    }

    #endregion
}

/// <summary>
/// Carries no data and does not say whether the sync failed or was cancelled.
/// </summary>
public sealed class DataSyncFailedOrCancelledEvent : IAppEvent
{
    #region Constructors

    public DataSyncFailedOrCancelledEvent()
    {
    }

    #endregion
}

public sealed class ScreenAccessibilityUpdatedEvent : IAppEvent
{
    #region Constructors

    public ScreenAccessibilityUpdatedEvent()
    {
    }

    #endregion
}

public sealed class SystemsSynchronizationCompletedEvent : IAppEvent
{
    #region Constructors

    public SystemsSynchronizationCompletedEvent()
    {
    }

    #endregion
}

public sealed class LocationsSynchronizationCompletedEvent : IAppEvent
{
    #region Constructors

    public LocationsSynchronizationCompletedEvent()
    {
    }

    #endregion
}

/// <summary>
/// Carries the container to show, the type of the sender, and whether a barcode search found it
/// (false by default).
/// </summary>
public sealed class DeviceContainerDisplayEvent : IAppEvent
{
    #region Properties

    public DeviceContainer DeviceContainer { get; }
    public Type SenderType { get; }
    public bool IsBarcodeSearch { get; }

    #endregion

    #region Constructors

    public DeviceContainerDisplayEvent(DeviceContainer deviceContainer, Type senderType, bool isBarcodeSearch = false)
    {
        DeviceContainer = deviceContainer;
        SenderType = senderType;
        IsBarcodeSearch = isBarcodeSearch;
    }

    #endregion
}
