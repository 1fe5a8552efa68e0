/*
 * Writes a server update snapshot to a stream and reads it back; reading needs the concrete
 * snapshot type, because the result is typed only as the interface.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Actions.Queue;

public interface IServerUpdateSnapshotSerializer
{
    Task Serialize(IServerUpdateSnapshot snapshot, Stream stream, CancellationToken ct = default);

    Task<IServerUpdateSnapshot> Deserialize(Type snapshotType, Stream stream, CancellationToken ct = default);
}
