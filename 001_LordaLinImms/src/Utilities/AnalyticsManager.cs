using Microsoft.Extensions.Logging;
using Sentry;
using LordaLin.Imms.Client.Utilities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// <b>Analytics</b> manager for posting custom data in an
/// <see cref="AnalyticsEvent" />.
/// </summary>
/// <remarks>
/// This service subscribes to <see cref="AnalyticsEvent" /> on
/// <see cref="IEventBus" />, turns each event into
/// <see cref="AnalyticsEventData" />, and forwards it to Sentry/diagnostics.
/// </remarks>
/// <seealso cref="IAnalyticsManager" />
/// <seealso cref="AnalyticsKeys" />
public class AnalyticsManager : IAnalyticsManager, IDisposable
{
    /// <summary>
    /// Provides user session information.
    /// </summary>
    /// <value>Interface for <see cref="IHasUserSession" />.</value>
    private readonly IHasUserSession hasUserSession;

    /// <summary>
    /// Provides network connection status and time.
    /// </summary>
    private readonly INetworkStatusLogger networkStatusLogger;

    /// <summary>
    /// Provides the event bus the analytics events are received from.
    /// </summary>
    private readonly IEventBus eventBus;

    /// <summary>
    /// Logger for this class.
    /// </summary>
    private readonly ILogger logger = Logging.GetLogger<AnalyticsManager>();

    public AnalyticsManager
    (IHasUserSession hasUserSession, INetworkStatusLogger networkStatusLogger, IEventBus eventBus)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.networkStatusLogger = networkStatusLogger ?? throw new ArgumentNullException(nameof(networkStatusLogger));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));

        // Subscribing in the constructor means events flow as soon as the manager exists; Dispose
        // must run to stop them.
        eventBus.Subscribe(this);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        eventBus.Unsubscribe(this);
    }

    /// <inheritdoc />
    public void Add(AnalyticsEventData analyticsEventData)
    {
        ArgumentNullException.ThrowIfNull(analyticsEventData, nameof(analyticsEventData));

        // Events posted before login or after logout are logged and dropped, never queued.
        if (hasUserSession.UserSession is null)
        {
            logger.LogInformation("{TypeName}: analytics no active user session.", GetType().Name);
            return;
        }

        IDictionary<string, string> eventProperties = analyticsEventData.GetEventProperties(
            hasUserSession.UserSession,
            networkStatusLogger);

        // Only the calling class and method are kept in the run diagnostics; the full property set
        // goes to the breadcrumb.
        AppRunDiagnosticsRecorder.RecordActivity(
            "Analytics",
            analyticsEventData.EventName,
            new Dictionary<string, string>
            {
                [AnalyticsKeys.CallingClassName]  = GetEventProperty(eventProperties, AnalyticsKeys.CallingClassName),
                [AnalyticsKeys.CallingMethodName] = GetEventProperty(eventProperties, AnalyticsKeys.CallingMethodName)
            },
            AppRunActivityPersistence.Immediate);

        // Breadcrumbs are added only when Sentry crash reporting is enabled for the build branch.
        if (BranchBehaviors.IsSentryCrashReportingEnabled)
        {
            SentrySdk.AddBreadcrumb(
                analyticsEventData.EventName,
                data: eventProperties);
        }
    }

    /// <summary>
    /// Returns null for an absent key instead of throwing, so the diagnostics dictionary can hold a
    /// null value.
    /// </summary>
    private static string? GetEventProperty(
        IDictionary<string, string> eventProperties,
        string key)
    {
        return eventProperties.TryGetValue(key, out string? value) ? value : null;
    }

    /// <summary>
    /// Invoked by the event bus for each posted AnalyticsEvent; the bus finds it through the
    /// Subscribe attribute.
    /// </summary>
    [Subscribe(EventHandlerType.Default)]
    private void OnAnalyticsEvent(AnalyticsEvent @event)
    {
        Add(@event.EventData);
    }
}
