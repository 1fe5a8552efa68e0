/*
 * Carries one drawing set row from a query with its location and root device columns; the contract
 * and drawing lists start empty and can be filled after the row is read.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models.QueryModels;

public sealed class DrawingSetListQueryModel
{
    public long Id { get; init; }
    public string Name { get; init; }
    public long LocationId { get; init; }
    public string LocationName { get; init; }
    public string LocationMaterializedPath { get; init; }
    public long RootDeviceId { get; init; }
    public long RootDeviceSyncId { get; init; }
    public List<Contract> Contracts { get; set; } = [];
    public List<DrawingListQueryModel> Drawings { get; set; } = [];
}
