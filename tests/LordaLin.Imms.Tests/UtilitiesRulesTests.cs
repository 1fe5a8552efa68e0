/*
 * Each test builds its own objects and checks one small utility rule: how analytics properties are
 * added, how the session cache treats failed runs, where the change monitor sets its baseline, how
 * diagnostic text is masked, how wrench presets are built and matched, how the equality comparers
 * behave, and how a drawing package survives a save and a load. Only the drawing test touches
 * disk, through a temporary file written and then read back.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.SplnxLoader;
using Xunit;

namespace LordaLin.Imms.Tests;

public class UtilitiesRulesTests
{
    [Fact]
    public void AnalyticsEventProperties_AddAnIdOnlyWithAValueAndAKey_AndKeepTheFirstValue()
    {
        Assert.Equal("42", AnalyticsEventProperties.WithId(42)[AnalyticsKeys.SyncId]);
        // A null id, or a blank key such as " ", adds nothing, so both calls return an empty
        // dictionary.
        Assert.Empty(AnalyticsEventProperties.WithId(null));
        Assert.Empty(AnalyticsEventProperties.WithId(42, " "));

        var properties = new Dictionary<string, string> { [AnalyticsKeys.SyncId] = "1" };
        // The calls chain on one dictionary: WithId(2) leaves the existing "1" in place, the null
        // id under "Other" and the blank value under "Blank" add no entry, and only "Screen" is
        // stored.
        properties.WithId(2).WithId(null, "Other").WithProperty("Blank", " ").WithProperty("Screen", "Tasks");

        Assert.Equal("1", properties[AnalyticsKeys.SyncId]);
        Assert.False(properties.ContainsKey("Other"));
        Assert.False(properties.ContainsKey("Blank"));
        Assert.Equal("Tasks", properties["Screen"]);
    }

    [Fact]
    public async System.Threading.Tasks.Task CachedRun_ThatWasCancelledOrFailed_RunsAgainForTheNextCaller()
    {
        var cache = new SessionMemoryCache { Enabled = true };

        // A cancelled factory and then a failing one both reach the caller, and neither outcome is
        // kept under "count".
        await Assert.ThrowsAsync<OperationCanceledException>(() => cache.GetOrCreateAsyncLazy<int>("count", _ => () => throw new OperationCanceledException()));
        await Assert.ThrowsAsync<InvalidOperationException>(() => cache.GetOrCreateAsyncLazy<int>("count", _ => () => throw new InvalidOperationException()));

        // The third call therefore runs its factory and caches 1, and the fourth call gets that
        // cached 1 back without its factory's 2.
        Assert.Equal(1, await cache.GetOrCreateAsyncLazy<int>("count", _ => () => System.Threading.Tasks.Task.FromResult(1)));
        Assert.Equal(1, await cache.GetOrCreateAsyncLazy<int>("count", _ => () => System.Threading.Tasks.Task.FromResult(2)));
    }

    [Fact]
    public void ChangeMonitor_ResetAndTrackedAgain_TakesTheCurrentValueAsTheNewBaseline()
    {
        var favorite = new FavoriteScreenModel { Name = "Pumps" };
        var monitor = new ChangeMonitor();
        monitor.BeginTransaction();
        monitor.TrackProperty(favorite, m => m.Name);
        monitor.EndTransaction();
        // Without the reset below, this edit from "Pumps" to "Valves" would count as a change.
        favorite.Name = "Valves";

        // Reset followed by tracking again records "Valves" as the new baseline, so HasChanges
        // stays false.
        monitor.Reset();
        monitor.BeginTransaction();
        monitor.TrackProperty(favorite, m => m.Name);
        monitor.EndTransaction();

        Assert.False(monitor.HasChanges);
    }

    [Fact]
    public void DiagnosticUploadPolicy_MasksAWholeDoubleQuotedValueWithSpaces()
    {
        // The quoted value holds spaces, but the whole quoted span, quotes included, is replaced,
        // and the trailing " ok" is kept.
        var sanitized = LordaLin.Imms.Diagnostics.DiagnosticUploadPolicy.SanitizeDiagnosticText("Opened ContractName=\"North Plant Line\" ok");

        Assert.Equal("Opened ContractName=[REDACTED] ok", sanitized);
    }

    [Fact]
    public void WrenchPreset_BandBecomesAWriteRequestThatMatchesTheToolByTrimmedNameAndExactTorques()
    {
        // A zero torque gives an Invalid band, and a desired preset cannot be built from an
        // Invalid band.
        Assert.Equal(SnapOnWrenchPresetBandKind.Invalid, SnapOnWrenchPresetBand.BuildTorqueBand(0m, SnapOnTorqueUnit.FootPound, null).Kind);
        Assert.Throws<ArgumentException>(() => SnapOnDesiredPresetBuilder.FromSuccessfulBand("Bolt A", new SnapOnWrenchPresetBandResult(SnapOnWrenchPresetBandKind.Invalid)));

        var band = SnapOnWrenchPresetBand.BuildTorqueBand(50m, SnapOnTorqueUnit.FootPound, null);
        Assert.Equal(SnapOnWrenchPresetBandKind.Success, band.Kind);
        // The name " Bolt A " reaches the request trimmed. Preset id 3 becomes PresetId, and the
        // request carries angle 0, batch size 1 and clockwise with the lock disabled.
        var desired = SnapOnDesiredPresetBuilder.FromSuccessfulBand(" Bolt A ", band);
        var request = desired.ToWriteRequest(3);

        Assert.Equal((3, "Bolt A", 50m, 0, 1, SnapOnWrenchPresetDirectionAndLock.ClockwiseLockDisabled, false),
            (request.PresetId, request.Name, request.TargetTorque, request.TargetAngle, request.BatchSize, request.DirectionAndLock, request.SkipOverTorque));
        // Matching ignores letter case and a trailing space in the name, but a MaxTorque that is 1
        // higher, or another name, does not match.
        Assert.True(desired.MatchesOnTool(request with { Name = "bolt a " }));
        Assert.False(desired.MatchesOnTool(request with { MaxTorque = request.MaxTorque + 1m }));
        Assert.False(desired.MatchesOnTool(request with { Name = "Bolt B" }));
    }

    [Fact]
    public void EqualityComparers_TellAnEditedValueFromTheOpenedOne()
    {
        // Null equals "", but letter case still counts.
        Assert.True(EqualityComparers.StringNullEqualsEmpty.Equals(null, ""));
        Assert.False(EqualityComparers.StringNullEqualsEmpty.Equals("a", "A"));
        // "" equals the NotSelected text, while null does not equal a real value such as "Room".
        Assert.True(EqualityComparers.StringNotSetEqualsNotSelected.Equals("", AppResources.NotSelected));
        Assert.False(EqualityComparers.StringNotSetEqualsNotSelected.Equals(null, "Room"));

        var opened = new DateTime(2026, 3, 1, 8, 30, 5);
        // Seconds are dropped rather than allowed as a tolerance: 08:30:05 plus 50 s is 08:30:55,
        // which is the same minute, but plus 55 s is 08:31:00, which is not.
        Assert.True(EqualityComparers.DateTimeExceptSecondsNullable.Equals(opened, opened.AddSeconds(50)));
        Assert.False(EqualityComparers.DateTimeExceptSecondsNullable.Equals(opened, opened.AddSeconds(55)));
        Assert.False(EqualityComparers.DateTimeExceptSecondsNullable.Equals(null, opened));
        Assert.True(EqualityComparers.DateTimeExceptSecondsNullable.Equals(null, null));

        // Only Id is compared, so the different names do not matter. An item never equals null.
        Assert.True(EqualityComparers.IdComparer.Equals(new LocationType { Id = 4, Name = "A" }, new LocationType { Id = 4, Name = "B" }));
        Assert.False(EqualityComparers.IdComparer.Equals(new LocationType { Id = 4 }, null));
        // The visible-device comparer also looks at DeviceIssueId, so the same Id with a different
        // issue counts as a different item.
        Assert.False(EqualityComparers.VisibleDeviceModelComparer.Equals(new BaseUpdateModel.DeviceModel { Id = 1, DeviceIssueId = 2 }, new BaseUpdateModel.DeviceModel { Id = 1 }));

        // Any order, but each item counted as often as it stands.
        var lists = new EqualityComparers.UnorderedCollectionComparer<string>(EqualityComparers.StringNullEqualsEmpty);
        // Under the inner comparer null matches "", and the order of items is ignored.
        Assert.True(lists.Equals(["a", null], ["", "a"]));
        Assert.Equal(lists.GetHashCode(["a", "b"]), lists.GetHashCode(["b", "a"]));
        // Both lists hold a, b, b in some count, but "a" appears twice in one and once in the
        // other, so they differ.
        Assert.False(lists.Equals(["a", "a", "b"], ["a", "b", "b"]));
    }

    [Fact]
    public async System.Threading.Tasks.Task ADrawingThatNamesADefinitionItDoesNotHold_StillOpens_AndKeepsTheIdsItNames()
    {
        // The package names a category, unit, family, material, property and device that it does not hold.
        var drawing = new SplnxDocumentModel
        {
            Metadata = new PackageMetadata { Version = "1.3", Document = "Pump room", Width = 400, Height = 300, TimeStamp = DateTime.UtcNow },
            Families = [new FamilyDefinition { Id = 1, Name = "Pumps", CategoryId = 7, UnitOfMeasureId = 8 }],
            Materials = [new MaterialDefinition { Id = 2, Name = "Steel", FamilyDefinitionId = 9 }],
            Assemblies = [new Assembly { Id = 1, UniqueId = "a1", Name = "Pump P-1", Type = "Device",
                BillOfMaterials = [new BillOfMaterialsRecord { MaterialId = 5, Quantity = 1 }],
                Properties = [new AssemblyProperty { PropertyDefinitionId = 6, Value = "Pump" }] }],
            GroupSets = [new GroupSet { Name = "Systems", Groups = [new Group { Name = "Water", AssemblyRecords = [new AssemblyRecord { AssemblyId = 3 }] }] }],
        };
        // The package goes through a real file so that LoadAsync reads it from a file stream, as
        // it would an opened drawing.
        var path = Path.GetTempFileName();
        using (var package = new MemoryStream())
        {
            new SplnxWriter().Save(package, drawing);
            await File.WriteAllBytesAsync(path, package.ToArray());
        }

        await using var file = File.OpenRead(path);
        // With loadImage false the drawing is opened without its image.
        var opened = await SplnxDocumentModel.LoadAsync(file, loadImage: false);

        Assert.NotNull(opened);
        var assembly = opened.Assemblies.Single();
        // Each dangling id comes back unchanged: category 7, unit 8, family 9, material 5,
        // property 6 and assembly 3.
        Assert.Equal((7, 8, 9, 5, 6, 3), (opened.Families.Single().CategoryId, opened.Families.Single().UnitOfMeasureId, opened.Materials.Single().FamilyDefinitionId,
            assembly.BillOfMaterials!.Single().MaterialId, assembly.Properties!.Single().PropertyDefinitionId, opened.GroupSets.Single().Groups.Single().AssemblyRecords.Single().AssemblyId));
    }
}
