using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Base for self-referencing tree entities. TEntity must be the deriving type itself, which lets
/// Parent, Children and the path query be typed to the concrete entity.
/// </summary>
public abstract class HierarchicalObject<TEntity> : EntityWithId, IHasUUID, INamed, IDescribed, ICanBeDisabled where TEntity : HierarchicalObject<TEntity>
{
	private int childrenCount;
	private string? description;
	private bool disabled;
	private string? fullPathName;
	private MaterializedPath? materializedPath;
	private string name = null!;
	private string? sortFullPathName;
	private string? sortName;
	private string? uuid;

	/// <summary>
	///     The number of direct child entities of this object.
	/// </summary>
	public int ChildrenCount { get => childrenCount; set => SetProperty(ref childrenCount, value); }

	[MaxLength(4096)]
	public string? Description { get => description; set => SetProperty(ref description, value); }

	/// <summary>
	///     Whether or not the entity is disabled.
	/// </summary>
	public bool Disabled { get => disabled; set => SetProperty(ref disabled, value); }

	[MaxLength(10485760)]
	public string? FullPathName { get => fullPathName; set => SetProperty(ref fullPathName, value); }

	public MaterializedPath? MaterializedPath { get => materializedPath; set => SetProperty(ref materializedPath, value); }

	public string Name { get => name; set => SetProperty(ref name, value); }

	[MaxLength(10485760)]
	public string? SortFullPathName { get => sortFullPathName; set => SetProperty(ref sortFullPathName, value); }

	[MaxLength(10485760)]
	public string? SortName { get => sortName; set => SetProperty(ref sortName, value); }

	[MaxLength(36)]
	public string? Uuid { get => uuid; set => SetProperty(ref uuid, value); }

	public abstract TEntity? Parent { get; set; }

	public abstract ICollection<TEntity> Children { get; set; }

	/// <summary>
	///     Finds the entities whose materialized path starts with the given path value.
	/// </summary>
	/// <param name="dc">The data context holding this entity.</param>
	/// <param name="path">The path value to find entities for.</param>
	/// <param name="sorted">Whether or not to sort the results by materialized path.</param>
	/// <param name="ct">An optional cancellation token to interrupt processing.</param>
	/// <returns>The list of entities whose materialized path starts with the path value provided.</returns>
	public static async Task<IList<TEntity>> MaterializedPathChildrenAsync(DbContext dc, string path, bool sorted = false, CancellationToken ct = default)
	{
		// Null or whitespace paths are rejected up front. An empty prefix would otherwise match
		// every row.
		if (dc is null)
			throw new ArgumentNullException(nameof(dc));
		if (string.IsNullOrWhiteSpace(path))
			throw new ArgumentNullException(nameof(path));
		// Results are untracked, but identity resolution makes rows that share the same key map to
		// a single instance. The Include loads the path so callers can read it without further
		// queries.
		var query = dc.Set<TEntity>()
			.Include(it => it.MaterializedPath)
			.AsNoTrackingWithIdentityResolution()
			.Where(it => it.MaterializedPath!.Path.StartsWith(path));
		// Without sorting, row order is whatever the database returns.
		if (sorted)
			query = query.OrderBy(it => it.MaterializedPath!.Path);
		return await query.ToListAsync(ct);
	}
}
