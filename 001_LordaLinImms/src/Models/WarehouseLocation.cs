/*
 * Warehouse location with an id and name fixed at creation and a full path name that can be
 * changed later.
 */
namespace LordaLin.Imms.Models;

public sealed class WarehouseLocation
{
    public long Id { get; init; }
    public string Name { get; init; }
    public string FullPathName { get; set; }
}
