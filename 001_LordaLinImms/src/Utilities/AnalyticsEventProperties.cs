
namespace LordaLin.Imms.Utilities;

/// <summary>
/// Helper methods for adding properties to analytics events.
/// </summary>
public static class AnalyticsEventProperties
{
    /// <inheritdoc cref="WithId(IDictionary{string, string}, long?, string)" />
    public static IDictionary<string, string> WithId(long? id, string key = AnalyticsKeys.SyncId) =>
        id.HasValue && !string.IsNullOrWhiteSpace(key)
            ? new Dictionary<string, string> { { key, id.ToString()! } }
            : [];

    /// <inheritdoc cref="WithId(IDictionary{string, string}, long?, string)" />
    public static IDictionary<string, string> WithProperty(
        string key,
        string value) =>
        !string.IsNullOrEmpty(value) && !string.IsNullOrWhiteSpace(key)
            ? new Dictionary<string, string> { { key, value } }
            : [];

    /// <summary>
    /// Adds a property with the key name and value of the Id from any
    /// identification value, if the key is valid and the id is not <c>null</c>.
    /// </summary>
    /// <param name="eventProperties">Properties to add to.</param>
    /// <param name="id">The identification.</param>
    /// <param name="key">The key by default uses <see cref="AnalyticsKeys.SyncId" />.</param>
    /// <returns>
    /// Dictionary of the event properties.
    /// </returns>
    public static IDictionary<string, string> WithId(this IDictionary<string, string> eventProperties,
        long? id,
        string key = AnalyticsKeys.SyncId)
    {
        // A null id or blank key leaves the dictionary unchanged instead of adding an empty value.
        ArgumentNullException.ThrowIfNull(eventProperties, nameof(eventProperties));

        if (!id.HasValue || string.IsNullOrWhiteSpace(key))
            return eventProperties;

        // An existing value under the same key is kept, not replaced.
        eventProperties.TryAdd(key, id.ToString()!);

        return eventProperties;
    }

    /// <summary>
    /// Adds a property with the key name and value <i>by name</i>, if the key
    /// and value are valid.
    /// </summary>
    public static IDictionary<string, string> WithProperty(
        this IDictionary<string, string> eventProperties,
        string key,
        string value)
    {
        ArgumentNullException.ThrowIfNull(eventProperties, nameof(eventProperties));

        // Unlike the dictionary-free overload, this one rejects whitespace-only values but accepts
        // a whitespace-only key.
        if (string.IsNullOrEmpty(key) || string.IsNullOrWhiteSpace(value))
            return eventProperties;

        eventProperties.TryAdd(key, value);

        return eventProperties;
    }
}
