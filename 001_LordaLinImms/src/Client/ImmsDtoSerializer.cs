/*
 * Defines a pluggable serializer for request and response bodies, with a JSON implementation
 * exposed as the shared default; subclasses read and write streams by runtime type, and the
 * generic overload casts the untyped result.
 */
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client;

public abstract class ImmsDtoSerializer {
    /// <summary>
    /// JSON response/request serializer for hooking into client
    /// </summary>
    public static readonly ImmsDtoSerializer Default = new JsonDtoSerializer(null);
    public abstract Task Serialize(object value, Stream stream, CancellationToken ct = default);
    public abstract Task<object?> Deserialize(System.Type type, Stream stream, CancellationToken ct = default);
    /// <summary>
    /// The result is cast directly, so a deserialized object of another type throws
    /// InvalidCastException instead of returning default.
    /// </summary>
    public async Task<T?> Deserialize<T>(Stream stream, CancellationToken ct = default) => (T?)await Deserialize(typeof(T), stream, ct);

}
