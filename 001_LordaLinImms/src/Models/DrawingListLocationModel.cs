/*
 * Location row for drawing lists, holding its id, name, materialized path and contracts.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public class DrawingListLocationModel
{
    public long Id { get; set; }
    public string? Name { get; set; }
    public string? MaterializedPath { get; set; }
    /// <summary>
    /// The empty-array default is fixed-size, so calling Add on it throws until a real collection
    /// is assigned.
    /// </summary>
    public ICollection<Contract> Contracts { get; set; } = Array.Empty<Contract>();
}
