/*
 * Holds the inputs that DeviceDetailsRefreshRequestFactory.Create reads: device and contract ids,
 * user role, refresh mode, production cell and time cutoff.
 */
namespace LordaLin.Imms.Actions.Network;

public sealed record DeviceDetailsRefreshRequestContext
{
    public required ISet<long> DeviceSyncIds { get; init; }

    public required bool IsProductionUser { get; init; }

    public required DetailsRefreshMode RefreshMode { get; init; }

    public required ISet<long> ContractSyncIds { get; init; }

    public required long? CurrentProductionCellSyncId { get; init; }

    public required DateTime? UpdatedAfter { get; init; }
}
