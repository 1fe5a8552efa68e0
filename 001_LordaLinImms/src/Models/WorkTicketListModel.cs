/*
 * Carries work ticket rows for a list view with an optional summary bar; each row copies what it
 * shows from a WT once, when built.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public sealed class WorkTicketListDataModel {
    public EntityListSummaryBarModel? SummaryBarModel { get; set; }
    public ICollection<WorkTicketListModel> Models { get; set; } = [];
}

/// <summary>
/// Values are read from the ticket at construction, so later changes to it are not reflected. A
/// missing number, state, location or scheduled date shows as AppResources.NotSet.
/// </summary>
public sealed class WorkTicketListModel(WT wt,
        ITimeZoneOffsetProvider? timeZoneOffsetProvider = null)
    : IEntityListModel {
    public long Id { get; } = wt.Id;
    public string? Name { get; } = wt.GetSummaryInfo();

    public string? NumberString => number ?? AppResources.NotSet;
    private readonly string? number = wt.Number;
    public MaintenanceCategoryType? CategoryType { get; } = wt.Category?.Type;
    public string StateName => state?.Name ?? AppResources.NotSet;
    private readonly WTState? state = wt.State;
    public int StateArgbColor => stateColor.ToArgbColor();
    private readonly int stateColor = wt.State?.Color ?? 0;
    public string LocationName => location?.Name ?? AppResources.NotSet;
    private readonly Location? location = wt.Location;
    /// <summary>
    /// In these custom formats the slash becomes the current culture's date separator, and hh with
    /// tt gives a 12-hour clock with an AM/PM designator.
    /// </summary>
    public string ScheduledDate => scheduled?.ToString("MM/dd/yy hh:mm tt") ?? AppResources.NotSet;
    public string DateOnlyScheduledDate => scheduled?.ToString("MM/dd/yy") ?? AppResources.NotSet;
    public string MonthDayScheduledDate => scheduled?.ToString("MM/dd") ?? AppResources.NotSet;
    private readonly DateTime? scheduled = wt.Scheduled;
    public int PriorityArgbColor => priorityColor.ToArgbColor();
    private readonly int priorityColor = wt.PriorityColor;
    public bool IsPastDue { get; } = wt.IsPastDue();
    public static bool ShouldColorPastDueDateText => false;
    /// <summary>
    /// Computed only for scheduled tickets, and null when no offset provider is given.
    /// </summary>
    public string? TimeZoneOffset { get; } = wt.Scheduled.HasValue
            ? timeZoneOffsetProvider?.GetOffsetString(wt.Contract?.Calendar?.TimeZoneId)
            : null;
}

public sealed class WorkTicketUpdateListModel : BaseUpdateListModel;
