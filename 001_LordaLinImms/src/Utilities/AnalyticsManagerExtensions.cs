using System.Runtime.CompilerServices;
using LordaLin.Imms.Client;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Extensions for providing <b>Analytics</b> services.
/// </summary>
public static class AnalyticsManagerExtensions
{
    /// <inheritdoc cref="IEventBus.Post{T}" />
    public static Task PostAnalyticsEvent(
        this IEventBus eventBus,
        AnalyticsEventData eventData) =>
        eventBus.Post(new AnalyticsEvent(eventData));

    /// <inheritdoc cref="IEventBus.Post{T}" />
    /// <param name="type">
    /// The type the <see cref="IAnalyticsManager" /> adds analytics event from.
    /// </param>
    /// <param name="eventName">
    /// THE analytics event name, preferably <b>only</b> from
    /// <see cref="AnalyticsKeys" />
    /// </param>
    /// <param name="methodName">
    /// OPTIONAL the method or property name, usually provided by
    /// <see cref="CallerMemberNameAttribute" />.
    /// </param>
    /// <param name="eventProperties">
    /// OPTIONAL event properties to add to the analytics event with
    /// <see cref="AnalyticsKeys" /> class constants or the key name without
    /// quotation marks.
    /// </param>
    /// <seealso cref="AnalyticsKeys" />
    public static Task PostAnalyticsEvent(
        this IEventBus eventBus,
        Type type,
        string eventName,
        [CallerMemberName] string methodName = "",
        IDictionary<string, string>? eventProperties = null) =>
        eventBus.Post(new AnalyticsEvent(new AnalyticsEventData(type, eventName, methodName, eventProperties)));

    /// <inheritdoc cref="PostAnalyticsEvent" />
    /// <summary>
    /// Initializes a new instance of the <see cref="AnalyticsEventData" />
    /// class.
    /// </summary>
    /// <param name="className">The class name.</param>
    /// <seealso cref="AnalyticsEventData(string,string,string,IDictionary{string,string}?)" />
    public static Task PostAnalyticsEvent(
        this IEventBus eventBus,
        string className,
        string eventName,
        [CallerMemberName] string methodName = "",
        IDictionary<string, string>? eventProperties = null) =>
        eventBus.Post(new AnalyticsEvent(new AnalyticsEventData(className, eventName, methodName, eventProperties)));

    /// <summary>
    /// Synchronously adds an analytics event to the
    /// <see cref="IAnalyticsManager" />.
    /// </summary>
    /// <param name="type">
    /// The type the <see cref="IAnalyticsManager" /> adds analytics event from.
    /// </param>
    /// <param name="eventName">
    /// THE analytics event name, preferably <b>only</b> from
    /// <see cref="AnalyticsKeys" />
    /// </param>
    /// <param name="methodName">
    /// OPTIONAL the method or property name, usually provided by
    /// <see cref="CallerMemberNameAttribute" />.
    /// </param>
    /// <param name="eventProperties">
    /// OPTIONAL event properties to add to the analytics event with
    /// <see cref="AnalyticsKeys" /> class constants or the key name without
    /// quotation marks.
    /// </param>
    /// <returns>
    /// An already completed task.
    /// </returns>
    /// <inheritdoc cref="IAnalyticsManager.Add" />
    /// <seealso cref="AnalyticsKeys" />
    public static Task Add(
        this IAnalyticsManager analyticsManager,
        Type type,
        string eventName,
        [CallerMemberName] string methodName = "",
        IDictionary<string, string>? eventProperties = null)
    {
        // The event is added synchronously; the returned task only lets callers await it alongside
        // bus posts.
        analyticsManager.Add(new AnalyticsEventData(type, eventName, methodName, eventProperties));

        return Task.CompletedTask;
    }

    /// <summary>
    /// Maps a client type to the OS label used in analytics; any other client type yields null so
    /// no OS key is added.
    /// </summary>
    public static string? GetOs(this LoginParametersClientType loginParametersClientType) =>
        loginParametersClientType switch
        {
            LoginParametersClientType.Android => "Android",
            LoginParametersClientType.Ios     => "iOS",
            LoginParametersClientType.Windows => "Windows",
            _                                 => null
        };
}
