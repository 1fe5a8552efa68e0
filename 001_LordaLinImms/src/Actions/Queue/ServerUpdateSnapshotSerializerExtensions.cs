/*
 * Converts a server-update snapshot to and from a stored ServerUpdatePayload. SaveSnapshot
 * serializes into memory and records the snapshot's runtime type name, its bytes and their length.
 * LoadSnapshot resolves that type name and deserializes only the recorded length. Both go through
 * the supplied serializer, so it must read what it writes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Queue
{
    public static class ServerUpdateSnapshotSerializerExtensions
    {
        [RequiresUnreferencedCode("Snapshot types are dynamically loaded from stored type names")]
        public static async Task<IServerUpdateSnapshot> LoadSnapshot(this ServerUpdatePayload payload,
            IServerUpdateSnapshotSerializer serializer, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(payload);
            ArgumentNullException.ThrowIfNull(serializer);

            // throwOnError makes an unknown or unloadable stored type name fail here rather than
            // return null.
            var type = Type.GetType(payload.Type, throwOnError: true)!;
            // DataLength is trusted only when it is between 1 and the array length; otherwise the
            // whole array is read. For example, DataLength 0 reads all bytes, and DataLength 120
            // with a 100-byte array reads 100.
            var count = (payload.DataLength > 0 && payload.DataLength <= payload.Data.Length)
                ? payload.DataLength
                : payload.Data.Length;

            // This MemoryStream constructor wraps the existing array without copying it.
            await using var buf = new MemoryStream(payload.Data, 0, count);
            return await serializer.Deserialize(type, buf, ct);
        }

        public static async Task SaveSnapshot(this ServerUpdatePayload payload,
            IServerUpdateSnapshot snapshot, IServerUpdateSnapshotSerializer serializer, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(payload);
            ArgumentNullException.ThrowIfNull(snapshot);
            ArgumentNullException.ThrowIfNull(serializer);

            await using var buf = new MemoryStream();
            await serializer.Serialize(snapshot, buf, ct);

            payload.Type = snapshot.GetType().GetFullName(true);

            // For a MemoryStream made with the parameterless constructor, TryGetBuffer succeeds;
            // the ToArray branch below covers the case where it does not.
            if (buf.TryGetBuffer(out var built))
            {
                payload.Data = built.ToArray(); // copies only what’s needed (buffer length == used length)
                payload.DataLength = built.Count;
            }
            else
            {
                payload.Data = buf.ToArray();
                payload.DataLength = (int)buf.Length; // same as data.Length
            }
        }
    }
}
