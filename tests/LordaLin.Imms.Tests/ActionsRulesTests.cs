using LordaLin.Imms.Actions.Network;
using Xunit;

namespace LordaLin.Imms.Tests;

public class ActionsRulesTests
{
    private static readonly DateTime LastRefresh = new(2026, 3, 1, 8, 0, 0, DateTimeKind.Utc);

    [Fact]
    public void SrDetailsRefresh_ManualRefreshAsksForTheWholeCase_AutomaticOnlyForLaterChanges()
    {
        SrDetailsRefreshRequestContext Context(DetailsRefreshMode mode) => new()
        {
            EntityType = SrDetailsRefreshEntityType.Case,
            RefreshMode = mode,
            CaseSyncId = 42,
            UpdatedAfter = LastRefresh,
        };

        var manual = SrDetailsRefreshRequestFactory.Create(Context(DetailsRefreshMode.Manual));
        Assert.Null(manual.UpdatedAfter);
        Assert.Equal(new long[] { 42 }, manual.SrIds);

        var automatic = SrDetailsRefreshRequestFactory.Create(Context(DetailsRefreshMode.Automatic));
        Assert.Equal(LastRefresh, automatic.UpdatedAfter);

        Assert.Throws<ArgumentNullException>(() => SrDetailsRefreshRequestFactory.Create(null!));
    }

    [Fact]
    public void DeviceDetailsRefresh_OnlyAutomaticRefreshesOfProductionUsersAreIncremental()
    {
        DeviceDetailsRefreshRequestContext Context(DetailsRefreshMode mode, bool production, long? cell) => new()
        {
            DeviceSyncIds = new HashSet<long> { 7 },
            IsProductionUser = production,
            RefreshMode = mode,
            ContractSyncIds = new HashSet<long> { 3 },
            CurrentProductionCellSyncId = cell,
            UpdatedAfter = LastRefresh,
        };

        var productionAutomatic = DeviceDetailsRefreshRequestFactory.Create(Context(DetailsRefreshMode.Automatic, true, 11));
        Assert.Equal(LastRefresh, productionAutomatic.UpdatedAfter);
        Assert.True(productionAutomatic.IncludeSRs);
        Assert.True(productionAutomatic.IncludeSRUpdates);
        Assert.True(productionAutomatic.IncludeDeviceTasks);
        Assert.Equal(new long[] { 11 }, productionAutomatic.ProductionCellIds);

        var productionManual = DeviceDetailsRefreshRequestFactory.Create(Context(DetailsRefreshMode.Manual, true, null));
        Assert.Null(productionManual.UpdatedAfter);
        Assert.Null(productionManual.ProductionCellIds);

        var otherAutomatic = DeviceDetailsRefreshRequestFactory.Create(Context(DetailsRefreshMode.Automatic, false, null));
        Assert.Null(otherAutomatic.UpdatedAfter);
        Assert.False(otherAutomatic.IncludeSRs);
        Assert.False(otherAutomatic.IncludeDeviceTasks);
        Assert.Equal(new long[] { 7 }, otherAutomatic.DeviceIds);
    }
}
