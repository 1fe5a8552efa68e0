/*
 * Display state for a device's details screen: descriptive text, status with its color and source
 * entity, location, termination links, component and connection counts, and child task summaries.
 * Most values are plain properties set by whoever builds the model, while the derived ones compute
 * labels and visibility flags on each read. WithSecondaryAvailability produces a copy with two
 * flags changed.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public sealed partial class DeviceDetailsModel : BaseShouldReloadModel
{
    /// <summary>
    /// Says which kind of record StatusEntityId refers to; None is the default value.
    /// </summary>
    public enum StatusEntityType
    {
        None,
        DeviceUpdate,
        DeviceTask,
    }

    [Reactive] private bool canShowStatus;

    public long? SyncId { get; set; }
    public string? SectionHeader { get; set; }
    public string? Description { get; set; }
    public int BuildId { get; init; }
    public string? Type { get; set; }
    public string? Status { get; set; }
    public int StatusColor { get; set; }
    public StatusEntityType StatusEntity { get; set; }
    public long? StatusEntityId { get; set; }
    public Location? Location { get; set; }
    public long? TerminationParentId { get; set; }
    public string? TerminationParent { get; set; }
    public long? TerminationConnectedToId { get; set; }
    public string? TerminationConnectedTo { get; set; }
    public int ComponentsCount { get; set; }
    public int ConnectionsCount { get; set; }
    public bool CanGoTo { get; set; }
    public bool HasCustomFields { get; set; }
    public bool HasAccModel { get; set; }
    public string? AccModelViewerUrl { get; set; }
    public IReadOnlyList<ChildTaskSummaryModel> ChildTaskSummaries { get; init; } = [];
    public int ArgbColor => StatusColor.ToArgbColor();
    public bool ShouldDisplayTerminationInfo => !string.IsNullOrWhiteSpace(TerminationParent) || !string.IsNullOrWhiteSpace(TerminationConnectedTo);
    /// <summary>
    /// A build id of zero or below hides the build id.
    /// </summary>
    public bool ShowBuildId => BuildId > 0;

    // For section headers
    public string ComponentsText => $"{AppResources.Components} ({ComponentsCount})";
    public string ConnectionsText => $"{AppResources.Connections} ({ConnectionsCount})";
    public bool HasComponents => ComponentsCount > 0;
    public bool HasConnections => ConnectionsCount > 0;
    public string LocationName => Location?.FullPathName ?? Location?.Name ?? string.Empty;
    /// <summary>
    /// A null Location makes the lifted comparison false, as does an id of zero.
    /// </summary>
    public bool IsValidLocation => Location?.Id > 0;

    public DeviceDetailsModel WithSecondaryAvailability(bool canGoTo, bool hasCustomFields)
    {
        // Every property is copied by hand, including the init-only BuildId and
        // ChildTaskSummaries, which can only be set here. A property added to this class must be
        // listed too, or the copy gets its default. The summaries list is shared with the source,
        // not cloned.
        return new DeviceDetailsModel
        {
            SyncId = SyncId,
            SectionHeader = SectionHeader,
            Description = Description,
            BuildId = BuildId,
            Type = Type,
            Status = Status,
            StatusColor = StatusColor,
            CanShowStatus = CanShowStatus,
            StatusEntity = StatusEntity,
            StatusEntityId = StatusEntityId,
            Location = Location,
            TerminationParentId = TerminationParentId,
            TerminationParent = TerminationParent,
            TerminationConnectedToId = TerminationConnectedToId,
            TerminationConnectedTo = TerminationConnectedTo,
            ComponentsCount = ComponentsCount,
            ConnectionsCount = ConnectionsCount,
            CanGoTo = canGoTo,
            HasCustomFields = hasCustomFields,
            HasAccModel = HasAccModel,
            AccModelViewerUrl = AccModelViewerUrl,
            ChildTaskSummaries = ChildTaskSummaries,
        };
    }
}
