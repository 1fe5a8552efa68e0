// Stand-in for the maintenance server: one entity it holds, with the times that updatedAfter and the deletion queries read.
using LordaLin.Imms.Client;

namespace ImmsServer;

/// <summary>An entity of one kind (the resource or static-data name), its last change and its deletion time.</summary>
public sealed class StoredEntity
{
    public string Kind { get; init; }
    public EntityWithId_DTO Dto { get; set; }
    public DateTime LastModified { get; set; }
    public DateTime? Deleted { get; set; }
    /// <summary>The updates (comments, transitions, …) sent for it, also where its DTO has no list that takes them.</summary>
    public List<EntityWithId_DTO> Updates { get; } = [];
}
