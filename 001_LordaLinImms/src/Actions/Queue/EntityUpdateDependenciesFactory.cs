using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Actions.Queue;

/// <summary>
/// Insert all task dependencies required to check dependencies and extract task category/name/type
/// </summary>
public delegate Task<
    IEnumerable<IServerUpdateDependency>
> EntityUpdateDependenciesFactory<in TSnapshot>(TSnapshot snapshot, DataContext dc, CancellationToken ct)
    where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot;
