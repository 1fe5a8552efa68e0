using LordaLin.Imms.Utilities;
using Xunit;

namespace LordaLin.Imms.Tests;

public class UtilitiesRulesTests
{
    [Fact]
    public void AnalyticsEventProperties_AddAnIdOnlyWithAValueAndAKey_AndKeepTheFirstValue()
    {
        Assert.Equal("42", AnalyticsEventProperties.WithId(42)[AnalyticsKeys.SyncId]);
        Assert.Empty(AnalyticsEventProperties.WithId(null));
        Assert.Empty(AnalyticsEventProperties.WithId(42, " "));

        var properties = new Dictionary<string, string> { [AnalyticsKeys.SyncId] = "1" };
        properties.WithId(2).WithId(null, "Other").WithProperty("Blank", " ").WithProperty("Screen", "Tasks");

        Assert.Equal("1", properties[AnalyticsKeys.SyncId]);
        Assert.False(properties.ContainsKey("Other"));
        Assert.False(properties.ContainsKey("Blank"));
        Assert.Equal("Tasks", properties["Screen"]);
    }

    [Fact]
    public void WrenchPreset_BandBecomesAWriteRequestThatMatchesTheToolByTrimmedNameAndExactTorques()
    {
        Assert.Equal(SnapOnWrenchPresetBandKind.Invalid, SnapOnWrenchPresetBand.BuildTorqueBand(0m, SnapOnTorqueUnit.FootPound, null).Kind);
        Assert.Throws<ArgumentException>(() => SnapOnDesiredPresetBuilder.FromSuccessfulBand("Bolt A", new SnapOnWrenchPresetBandResult(SnapOnWrenchPresetBandKind.Invalid)));

        var band = SnapOnWrenchPresetBand.BuildTorqueBand(50m, SnapOnTorqueUnit.FootPound, null);
        Assert.Equal(SnapOnWrenchPresetBandKind.Success, band.Kind);
        var desired = SnapOnDesiredPresetBuilder.FromSuccessfulBand(" Bolt A ", band);
        var request = desired.ToWriteRequest(3);

        Assert.Equal((3, "Bolt A", 50m, 0, 1, SnapOnWrenchPresetDirectionAndLock.ClockwiseLockDisabled, false),
            (request.PresetId, request.Name, request.TargetTorque, request.TargetAngle, request.BatchSize, request.DirectionAndLock, request.SkipOverTorque));
        Assert.True(desired.MatchesOnTool(request with { Name = "bolt a " }));
        Assert.False(desired.MatchesOnTool(request with { MaxTorque = request.MaxTorque + 1m }));
        Assert.False(desired.MatchesOnTool(request with { Name = "Bolt B" }));
    }
}
