/*
 * Carries one drawing row from a query: its ids, name and digest bytes, the drawing set it belongs
 * to, its location's name and materialized path, and created and updated times.
 */
namespace LordaLin.Imms.Models.QueryModels;

public sealed class DrawingListQueryModel
{
    public long Id { get; init; }
    public long SyncId { get; init; }
    public string Name { get; init; }
    public byte[] Digest { get; init; }
    public long DrawingSetId { get; init; }
    public long LocationId { get; init; }
    public string LocationName { get; init; }
    public string LocationMaterializedPath { get; init; }
    public DateTime? Created { get; init; }
    public DateTime? LastUpdated { get; init; }
}
