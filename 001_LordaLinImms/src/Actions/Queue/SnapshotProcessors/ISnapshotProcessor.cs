/*
 * A processor is first asked through CanProcessSnapshot whether it handles a given snapshot, then
 * processes it into a ServerUpdateSnapshotProcessorResult. One overload works against a
 * DataContext the caller passes in; the other takes none and leaves the context to the
 * implementation.
 */
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Actions.Queue.SnapshotProcessors;

public interface ISnapshotProcessor
{
    bool CanProcessSnapshot<TSnapshot>(TSnapshot snapshot)
        where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot;

    Task<ServerUpdateSnapshotProcessorResult> ProcessSnapshot<TSnapshot>(TSnapshot snapshot,
        CancellationToken ct = default)
        where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot;

    Task<ServerUpdateSnapshotProcessorResult> ProcessSnapshot<TSnapshot>(DataContext dc, TSnapshot snapshot,
        CancellationToken ct = default)
        where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot;
}
