namespace LordaLin.Imms.Utilities;

/// <summary>
/// Names of the analytics event properties; each key is its own name, as the callers that pass a key by name write it (e.g. "SyncId").
/// </summary>
public static class AnalyticsKeys
{
    public const string SyncId = nameof(SyncId);

    public const string CallingClassName = nameof(CallingClassName);

    public const string CallingMethodName = nameof(CallingMethodName);

    public const string OnlineTime = nameof(OnlineTime);

    public const string OnlinePercent = nameof(OnlinePercent);

    public const string OperatingSystem = nameof(OperatingSystem);

    public const string UserId = nameof(UserId);

    public const string ServerVersion = nameof(ServerVersion);

    public const string ServerVersionLastUpdate = nameof(ServerVersionLastUpdate);

    public const string ServerUri = nameof(ServerUri);
}
