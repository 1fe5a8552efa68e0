using System.Globalization;
using System.Runtime.CompilerServices;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Utilities;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Analytics event data to be added to the
/// <see cref="IAnalyticsManager" />.
/// </summary>
/// <remarks>
/// Analytics is recorded to diagnostics and crash reporting breadcrumbs by
/// <see cref="IAnalyticsManager" />
/// .
/// </remarks>
/// <seealso cref="IAnalyticsManager" />
public sealed class AnalyticsEventData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AnalyticsEventData" />
    /// class.
    /// </summary>
    /// <param name="className">The class name.</param>
    /// <param name="methodName">
    /// The method or property name, usually provided by
    /// <see cref="CallerMemberNameAttribute" />.
    /// </param>
    /// <param name="eventName">The analytics event name.</param>
    /// <param name="eventProperties">
    /// Optional properties to add to the analytics event with
    /// <see cref="AnalyticsKeys" /> class constants or the key name without
    /// quotation marks.
    /// </param>
    /// <remarks>
    /// A user session must be assigned to an
    /// <see cref="IAnalyticsManager" /> and
    /// <see cref="IHasUserSession.UserSession" /> cannot be null for any
    /// event to be added.
    /// </remarks>
    /// <seealso cref="AnalyticsKeys" />
    /// <seealso cref="IAnalyticsManager.UserSession" />
    /// <seealso cref="IHasUserSession.UserSession" />
    public AnalyticsEventData(string className,
        string eventName,
        [CallerMemberName] string methodName = "",
        IDictionary<string, string>? eventProperties = null)
    {
        // A null dictionary is replaced by a new one; a caller's dictionary is kept and later
        // written into by GetEventProperties.
        EventProperties = eventProperties ?? new Dictionary<string, string>();

        // Whitespace-only names are rejected too, yet reported as ArgumentNullException rather
        // than ArgumentException.
        if (string.IsNullOrWhiteSpace(className))
            throw new ArgumentNullException(nameof(className));
        ClassName = className;

        // An explicit empty method name throws here; callers relying on CallerMemberName always
        // get a name filled in.
        if (string.IsNullOrWhiteSpace(methodName))
            throw new ArgumentNullException(nameof(methodName));
        MethodName = methodName;

        if (string.IsNullOrWhiteSpace(eventName))
            throw new ArgumentNullException(nameof(eventName));
        EventName = eventName;
    }

    /// <summary>
    /// READ ONLY the event properties given to this instance as
    /// <see cref="AnalyticsKeys" /> class constants or the key name without
    /// quotation marks.
    /// </summary>
    /// <seealso cref="AnalyticsKeys" />
    public IDictionary<string, string> EventProperties { get; }

    /// <summary>
    /// READ ONLY the name of the class that will be calling this instance.
    /// </summary>
    private string ClassName { get; }

    /// <summary>
    /// READ ONLY the name of the method or property that will be calling this
    /// instance.
    /// </summary>
    /// <remarks>
    /// This property is automatically filled by <see cref="CallerMemberName" />.
    /// </remarks>
    private string MethodName { get; }

    /// <summary>
    /// READ ONLY the name of the event as assigned by, perhaps best practices
    /// and preferably <b>only</b> from <see cref="AnalyticsKeys" />.
    /// </summary>
    /// <inheritdoc cref="EventProperties" path="/seealso" />
    public string EventName { get; }

    /// <inheritdoc cref="AnalyticsEventData(string,string,string,IDictionary{string,string}?)" />
    /// <seealso cref="AnalyticsEventData(string,string,string,IDictionary{string,string}?)" />
    public AnalyticsEventData(Type type,
        string eventName,
        [CallerMemberName] string methodName = "",
        IDictionary<string, string>? eventProperties = null)
        : this(type.FullName!, eventName, methodName, eventProperties)
    {
    }

    /// <summary>
    /// Gets the event properties and logs the network status.
    /// </summary>
    /// <param name="userSession">The user session.</param>
    /// <param name="networkStatusLogger">The network status logger.</param>
    /// <returns>
    /// Dictionary of the event properties.
    /// </returns>
    /// <inheritdoc cref="EventProperties" path="/seealso" />
    public IDictionary<string, string> GetEventProperties(UserSession userSession,
        INetworkStatusLogger networkStatusLogger)
    {
        // TryAdd never overwrites, so a caller-supplied value for the same key wins over the
        // computed one.
        EventProperties.TryAdd(AnalyticsKeys.CallingClassName, ClassName);
        EventProperties.TryAdd(AnalyticsKeys.CallingMethodName, MethodName);

        // Network status is read at the moment properties are gathered, not when the event was
        // created.
        NetworkStatusData networkStatusData = networkStatusLogger.GetNetworkStatusData();

        EventProperties.TryAdd(AnalyticsKeys.OnlineTime, networkStatusData.OnlineTime());
        EventProperties.TryAdd(AnalyticsKeys.OnlinePercent, networkStatusData.OnlinePercent());

        // The operating system is added only when the client type maps to a known platform;
        // unknown types add no key.
        if (LoginParametersClientTypeExtensions.GetClientType()?.GetOs() is { } operatingSystem)
            EventProperties.TryAdd(AnalyticsKeys.OperatingSystem, operatingSystem);

        // Session-free properties are already added, so a null session still returns class,
        // method, network and OS values.
        if (userSession is null)
            return EventProperties;

        EventProperties.TryAdd(AnalyticsKeys.UserId, userSession.UserId.ToString());

        // A missing or blank server version is recorded as the localized Unknown text instead of
        // being left out.
        EventProperties.TryAdd(AnalyticsKeys.ServerVersion,
            !string.IsNullOrWhiteSpace(userSession.ServerVersionData?.Version)
                ? userSession.ServerVersionData.Version
                : AppResources.Unknown);

        // The last update uses invariant culture so the value reads the same on every device
        // locale.
        EventProperties.TryAdd(
            AnalyticsKeys.ServerVersionLastUpdate,
            userSession.ServerVersionData is { LastUpdate: not null }
                ? userSession.ServerVersionData.LastUpdate.Value.ToString(CultureInfo
                    .InvariantCulture)
                : AppResources.Unknown);

        EventProperties.TryAdd(AnalyticsKeys.ServerUri, userSession.Uri.ToString());

        return EventProperties;
    }
}
