/*
 * Turns a case into read-only display data for one case list row, from one of three sources: an SR
 * entity, a flattened CaseListQueryModel, or a CaseModel. The query-model constructor first builds
 * a CaseModel through CreateCaseModel and passes it to the base class. Each constructor fills the
 * same display fields: due dates formatted with a not-set fallback, location, reported-on dates, a
 * time-zone offset, an optional drawing pin point, a zoom command and visibility flags from
 * FieldBehaviorModel. The summary text is rebuilt on every read by
 * CaseListSummaryDisplayFormatter, which receives only the issue types and device names whose
 * fields are visible.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.QueryModels;
using LordaLin.Imms.Utilities;
using SkiaSharp;
using System.Reactive;

namespace LordaLin.Imms.Models;

public sealed class CaseListModel : BaseCaseListModel
{
    /// <summary>
    /// Stays null when built from a CaseModel, because that constructor never assigns it.
    /// </summary>
    private readonly string? categoryName;
    private readonly MaintenanceCategoryType? categoryType;
    private readonly IReadOnlyCollection<string> deviceNames;
    /// <summary>
    /// Always empty when built from a CaseModel, so a Problem summary then falls back to the
    /// category name.
    /// </summary>
    private readonly IReadOnlyCollection<string> issueTypes;

    public string LocationName { get; }
    public bool IsLocationSet { get; }
    public string DateOnlyDueDate { get; }
    public string MonthDayDueDate { get; }
    public DateTime? ReportedOnDate { get; }
    public DateTime? ReportedOn { get; }
    public string TimeZoneOffset { get; }
    public Action<DrawingObjectType, long> OnZoomHere { get; set; }
    public string ResponsiblePartyText { get; set; } = string.Empty;
    public SKPoint? DrawingPinCoordinate { get; }
    public (int Total, int Complete)? TasksProgress { get; init; }

    /// <summary>
    /// Recomputed on each get, so it reflects the FieldBehaviorModel in place at read time.
    /// </summary>
    public string SummaryDisplayText => CreateSummaryDisplayText();

    public ReactiveUI.ReactiveCommand<Unit, Unit> ZoomToPinCommand { get; }

    public bool IsDueDateVisible { get; }
    public bool IsLocationVisible { get; }

    public CaseListModel(SR @case, bool isOpen, ITimeZoneOffsetProvider? timeZoneOffsetProvider = null, InstanceSetting? instanceSetting = null) : base(@case, isOpen, instanceSetting)
    {
        categoryName = @case.Category?.Name;
        categoryType = @case.Category?.Type;
        issueTypes = GetEnabledIssueTypes(@case);
        deviceNames = GetEnabledDeviceNames(@case);

        // Format dates
        DueDate = @case.DueDate?.ToString("MM/dd/yy hh:mm tt") ?? AppResources.NotSet;
        DateOnlyDueDate = FormatDateOnly(@case.DueDate);
        MonthDayDueDate = FormatMonthDay(@case.DueDate);
        LocationName = @case.Location?.Name ?? AppResources.NotSet;
        IsLocationSet = @case.Location != null;
        ReportedOnDate = @case.ReportedOn?.Date;
        ReportedOn = @case.ReportedOn;
        // The offset is only looked up when a due date exists; with no provider, or no due date,
        // it stays null.
        TimeZoneOffset = @case.DueDate.HasValue ? timeZoneOffsetProvider?.GetOffsetString(@case.Contract?.Calendar?.TimeZoneId) : null;
        DrawingPinCoordinate = @case.DrawingPin != null ? new SKPoint(@case.DrawingPin.X, @case.DrawingPin.Y) : null;

        // OnZoomHere is settable and may be unset, in which case running the command does nothing;
        // Id comes from the base model.
        ZoomToPinCommand = ReactiveUI.ReactiveCommand.Create(() =>
        {
            OnZoomHere?.Invoke(DrawingObjectType.Case, Id);
        });

        // Both flags need non-blank text and the field behavior to mark that field visible.
        IsDueDateVisible = !string.IsNullOrWhiteSpace(DueDate) && SRFieldBehaviorUtils.IsVisibleBehavior(FieldBehaviorModel, SRField.DueDate);
        IsLocationVisible = !string.IsNullOrWhiteSpace(LocationName) && SRFieldBehaviorUtils.IsVisibleBehavior(FieldBehaviorModel, SRField.Location);
    }

    public CaseListModel(CaseListQueryModel model, List<string>? devices, List<string> issueTypes, (int Total, int Complete)? tasksProgress, SRFieldBehaviorModel fieldBehaviorModel, ITimeZoneOffsetProvider? timeZoneOffsetProvider = null, InstanceSetting? instanceSetting = null)
        : base(CreateCaseModel(model, devices, instanceSetting))
    {
        categoryName = model.Category?.Name;
        categoryType = model.Category?.Type;
        this.issueTypes = issueTypes;
        // A null device list becomes empty, matching the Devices value given to CreateCaseModel.
        deviceNames = devices ?? [];

        // Format dates
        DueDate = model.SrDueDate?.ToString("MM/dd/yy hh:mm tt") ?? AppResources.NotSet;
        DateOnlyDueDate = FormatDateOnly(model.SrDueDate);
        MonthDayDueDate = FormatMonthDay(model.SrDueDate);
        LocationName = model.LocationName ?? AppResources.NotSet;
        IsLocationSet = model.LocationId != null;
        ReportedOnDate = model.SrReportedOn?.Date;
        ReportedOn = model.SrReportedOn;
        TimeZoneOffset = model.SrDueDate.HasValue ? timeZoneOffsetProvider?.GetOffsetString(model.ContractCalendarTimeZoneId) : null;
        DrawingPinCoordinate = model.HasDrawingPin ? new SKPoint(model.SrDrawingPinX, model.SrDrawingPinY) : null;

        ZoomToPinCommand = ReactiveUI.ReactiveCommand.Create(() =>
        {
            OnZoomHere?.Invoke(DrawingObjectType.Case, Id);
        });

        TasksProgress = tasksProgress;
        // A null behavior model falls back to the shared default, so the visibility checks below
        // always have a model.
        FieldBehaviorModel = fieldBehaviorModel ?? SRFieldBehaviorListModel.Default;

        IsDueDateVisible = !string.IsNullOrWhiteSpace(DueDate) && SRFieldBehaviorUtils.IsVisibleBehavior(FieldBehaviorModel, SRField.DueDate);
        IsLocationVisible = !string.IsNullOrWhiteSpace(LocationName) && SRFieldBehaviorUtils.IsVisibleBehavior(FieldBehaviorModel, SRField.Location);
    }

    private static CaseModel CreateCaseModel(CaseListQueryModel model, List<string>? devices, InstanceSetting? instanceSetting)
    {
        // The case counts as open only with a state id and none of the cancelled, closed or
        // suspended flags; this drives the LOTO and category icon values.
        var openState = CaseCategoryIconStateFactory.FromOpenState(model.Category, instanceSetting, model.StateId != null && !model.IsCancelled && !model.IsClosed && !model.IsSuspended);

        return new CaseModel
        {
            Id = model.SrId,
            Name = !String.IsNullOrWhiteSpace(model.SrName) ? model.SrName.Trim() : model.SrName!,
            NumberString = model.SrNumber,
            Devices = devices ?? [],
            StateName = model.StateName,
            StateArgbColor = model.StateColor.ToArgbColor(),
            PriorityArgbColor = model.PriorityColor.ToArgbColor(),
            CategoryType = model.Category?.Type,
            IsLotoCase = openState.IsLotoCase,
            IsLotoLocked = openState.IsLotoLocked,
            CategoryIconKind = openState.CategoryIconKind,
            DueDate = model.SrDueDate,
            DueDateType = DueDateTypeHelper.Calculate(model.IsCancelled, model.IsClosed, model.SrClosed, model.SrDueDate),
            IsPastDue = model.SrDueDate.HasValue && model.SrDueDate.Value < DateTime.Now
        };
    }

    public CaseListModel(CaseModel model, ITimeZoneOffsetProvider? timeZoneOffsetProvider = null) : base(model)
    {
        categoryType = model.CategoryType;
        issueTypes = [];
        deviceNames = model.Devices?.ToArray() ?? [];

        // Format dates
        DueDate = model.DueDate?.ToString("MM/dd/yy hh:mm tt") ?? AppResources.NotSet;
        DateOnlyDueDate = FormatDateOnly(model.DueDate);
        MonthDayDueDate = FormatMonthDay(model.DueDate);
        LocationName = model.LocationName ?? AppResources.NotSet;
        IsLocationSet = model.IsLocationSet;
        ReportedOnDate = model.ReportedOnDate?.Date;
        ReportedOn = model.ReportedOn;
        TimeZoneOffset = model.DueDate.HasValue ? timeZoneOffsetProvider?.GetOffsetString(model.TimeZoneOffset) : null;
        // A value of exactly zero on either axis is read as having no pin.
        DrawingPinCoordinate = model.DrawingPinX == 0f || model.DrawingPinY == 0f ? null : new SKPoint(model.DrawingPinX, model.DrawingPinY);

        ZoomToPinCommand = ReactiveUI.ReactiveCommand.Create(() =>
        {
            OnZoomHere?.Invoke(DrawingObjectType.Case, Id);
        });

        TasksProgress = model.TasksProgress;
        FieldBehaviorModel = model.FieldBehaviorModel ?? SRFieldBehaviorListModel.Default;

        IsDueDateVisible = !string.IsNullOrWhiteSpace(DueDate) && SRFieldBehaviorUtils.IsVisibleBehavior(FieldBehaviorModel, SRField.DueDate);
        IsLocationVisible = !string.IsNullOrWhiteSpace(LocationName) && SRFieldBehaviorUtils.IsVisibleBehavior(FieldBehaviorModel, SRField.Location);
    }

    /// <summary>
    /// Constant false for every instance.
    /// </summary>
    public static bool ShouldColorPastDueDateText => false;

    /// <summary>
    /// Formats the tuple as Total, then Complete, followed by the percentage that ConversionUtils
    /// returns for (Complete, Total); null when no progress was given.
    /// </summary>
    public string? TasksProgressString => TasksProgress.HasValue ? $"{TasksProgress.Value.Item1} {AppResources.OfLowercase} {TasksProgress.Value.Item2} {AppResources.TasksCompleteLowercase} ({ConversionUtils.CompletionPercentage(TasksProgress.Value.Item2, TasksProgress.Value.Item1)})" : null;

    private string CreateSummaryDisplayText()
    {
        return CaseListSummaryDisplayFormatter.Create(new CaseListSummaryDisplayInput
        {
            Summary = Name,
            CategoryName = categoryName,
            CategoryType = categoryType,
            IssueTypes = GetVisibleIssueTypes(),
            DeviceNames = GetVisibleDeviceNames()
        });
    }

    /// <summary>
    /// When the Symptom field is hidden, an empty list is returned, so issue types drop out of the
    /// summary.
    /// </summary>
    private IReadOnlyCollection<string> GetVisibleIssueTypes()
    {
        return SRFieldBehaviorUtils.IsVisibleBehavior(FieldBehaviorModel, SRField.Symptom) ? issueTypes : [];
    }

    /// <summary>
    /// When the Device field is hidden, an empty list is returned, so no device name is appended to
    /// the summary.
    /// </summary>
    private IReadOnlyCollection<string> GetVisibleDeviceNames()
    {
        return SRFieldBehaviorUtils.IsVisibleBehavior(FieldBehaviorModel, SRField.Device) ? deviceNames : [];
    }

    /// <summary>
    /// Takes symptoms from device issues where both the issue and its device are enabled. If that
    /// gives nothing, it uses the case-level symptoms that have no DeviceIssueId. For example, one
    /// enabled device with no symptoms still triggers the fallback. Entries can be null when a
    /// symptom has no name; the formatter trims and drops those.
    /// </summary>
    private static IReadOnlyCollection<string> GetEnabledIssueTypes(SR @case)
    {
        var enabled = (@case.Devices ?? [])
            .Where(deviceIssue => !deviceIssue.Disabled && deviceIssue.Device is { Disabled: false })
            .SelectMany(deviceIssue => deviceIssue.Symptoms ?? [])
            .Select(srSymptom => srSymptom.Symptom?.Name)
            .ToArray();

        return enabled.Length > 0
            ? enabled!
            : (@case.Symptoms ?? [])
                .Where(srSymptom => !srSymptom.DeviceIssueId.HasValue)
                .Select(srSymptom => srSymptom.Symptom?.Name)
                .ToArray()!;
    }

    /// <summary>
    /// Keeps only issues where both the issue and its device are enabled; a device with a null name
    /// gives a null entry.
    /// </summary>
    private static IReadOnlyCollection<string> GetEnabledDeviceNames(SR @case)
    {
        return (@case.Devices ?? [])
            .Where(deviceIssue => !deviceIssue.Disabled && deviceIssue.Device is { Disabled: false })
            .Select(deviceIssue => deviceIssue.Device?.Name)
            .ToArray()!;
    }

    /// <summary>
    /// Two-digit year, for example 03/07/24; no date gives the not-set text.
    /// </summary>
    private static string FormatDateOnly(DateTime? date)
    {
        return date?.ToString("MM/dd/yy") ?? AppResources.NotSet;
    }

    private static string FormatMonthDay(DateTime? date)
    {
        return date?.ToString("MM/dd") ?? AppResources.NotSet;
    }
}
