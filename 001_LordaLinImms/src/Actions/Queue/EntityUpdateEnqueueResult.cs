using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Actions.Queue
{
    /// <summary>
    /// Compound result of an Execute-And-Enqueue action.
    /// </summary>
    public sealed record EntityUpdateEnqueueResult<TSnapshot>(TSnapshot Snapshot, ServerUpdateJob Job)
        where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot;
}
