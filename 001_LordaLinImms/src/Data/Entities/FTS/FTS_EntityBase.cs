/*
 * Fields shared by the search rows: a RowId key, Match text and a nullable Rank.
 */
namespace LordaLin.Imms.Data.Entities.FTS;

public class FTS_EntityBase : DataObject
{
    public long RowId { get; set; }
    public string? Match { get; set; }
    public double? Rank { get; set; }
}
