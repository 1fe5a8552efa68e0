// Stand-in for the maintenance server: JSON in and out through the client's JsonDtoSerializer, and the query values the client writes.
using System.Globalization;
using System.Text;
using LordaLin.Imms.Client;

namespace ImmsServer;

/// <summary>Reads requests and writes replies in the client's own wire format.</summary>
public static class Wire
{
    /// <summary>The body written by the client's serializer (runtime types, classCodes, epoch dates).</summary>
    public static IResult Json(ServerState state, object value, int status = StatusCodes.Status200OK) =>
        Results.Text(Encoding.UTF8.GetString(state.Serializer.SerializeToUtf8Bytes(value)), "application/json", Encoding.UTF8, status);

    /// <summary>The mobile list envelope: apiVersion, data and (when given) ids.</summary>
    public static IResult List(ServerState state, IEnumerable<IModelId> data, IEnumerable<long> ids = null) =>
        Json(state, new MobileListResult<IModelId>
        {
            ApiVersion = state.ApiVersion,
            Data = data.ToList(),
            Ids = ids is null ? null : new SortedSet<long>(ids),
        });

    public static async Task<T> Read<T>(ServerState state, HttpRequest request) =>
        (T)await Read(state, request, typeof(T));

    public static async Task<object> Read(ServerState state, HttpRequest request, Type type) =>
        await state.Serializer.Deserialize(type, request.Body, request.HttpContext.RequestAborted)
        ?? throw new BadHttpRequestException("Empty body");

    /// <summary>Values of a query key, sent as repeated keys or as a comma list.</summary>
    public static HashSet<long> Longs(HttpRequest request, string key) =>
        request.Query[key].SelectMany(v => (v ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            .Select(v => long.Parse(v, CultureInfo.InvariantCulture)).ToHashSet();

    public static long? Long(HttpRequest request, string key) =>
        long.TryParse(request.Query[key].FirstOrDefault(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) ? value : null;

    public static bool Bool(HttpRequest request, string key) =>
        bool.TryParse(request.Query[key].FirstOrDefault(), out bool value) && value;

    /// <summary>An epoch-milliseconds query value (updatedAfter, deletedAfter, dateStart) as UTC time.</summary>
    public static DateTime? Time(HttpRequest request, string key) =>
        Long(request, key) is long ms ? DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime : null;

    /// <summary>The session's user, put there by the session filter.</summary>
    public static User_MDTO User(HttpContext context) => (User_MDTO)context.Items[nameof(User_MDTO)];
}
