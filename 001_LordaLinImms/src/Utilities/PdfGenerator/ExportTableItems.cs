/*
 * Flattens device and case data into read-only, display-ready strings for PDF export rows.
 * ExportItem copies a device list entry and adds optional completion and unit values. ExportCase
 * builds its strings once, in either constructor, from a device issue or from a case. Its Device,
 * Symptom and AssignedTo getters blank those strings when the field behavior model marks the field
 * as not visible.
 */
using System.Globalization;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using ReactiveUI;

namespace LordaLin.Imms.Utilities.PdfGenerator;

public abstract class BaseExportItem : ReactiveObject;

public sealed class ExportItem : BaseExportItem
{
    /// <summary>
    /// Copies values at construction, so later changes to the device list entry are not reflected;
    /// null names and details become empty strings.
    /// </summary>
    public ExportItem(DeviceListModel deviceListModel)
    {
        Id = deviceListModel.Id;
        ResolveName = deviceListModel.ResolveName ?? string.Empty;
        Details = deviceListModel.Details ?? string.Empty;
        State = deviceListModel.State;
        StatusColor = deviceListModel.StatusColor;
        HasOpenCases = deviceListModel.HasOpenCases;
    }

    public long Id { get; }

    public string ResolveName { get; }

    public string Details { get; }

    public DeviceState State { get; }

    public int StatusColor { get; }

    public bool HasOpenCases { get; }

    public double? UnitsEstimate { get; set; }

    public Client.MeasureUnit? UnitOfMeasure { get; set; }

    public DateTime? EffectiveTime { get; set; }

    /// <summary>
    /// Formats with the current culture, so the separator between month, day and year follows the
    /// device locale.
    /// </summary>
    public string CompletedDate => EffectiveTime?.ToString("MM/dd/yy") ?? string.Empty;

    /// <summary>
    /// For an estimate of 2.5 and a unit value U this yields "2.5 U"; without an estimate the unit
    /// is ignored and the result is empty.
    /// </summary>
    public string Units => UnitsEstimate is null
        ? string.Empty
        : $"{UnitsEstimate} {UnitOfMeasure}";
}

public sealed class ExportCase : BaseExportItem
{
    private readonly DateTime? lastModified;
    private readonly string assignedToString;
    private readonly string devicesString;
    private readonly string symptomString;

    public ExportCase(DeviceIssue deviceIssue)
    {
        ArgumentNullException.ThrowIfNull(deviceIssue);

        var assignees = deviceIssue.Sr?.GetAssignees()
            .Select(it => it.FullName).ToArray() ?? [];

        devicesString = deviceIssue.Device?.ResolveName ?? string.Empty;
        Number = deviceIssue.Sr?.Number ?? string.Empty;
        lastModified = deviceIssue.Sr?.LastModified;
        Summary = deviceIssue.Sr?.Name ?? string.Empty;
        // Takes the first symptom tied to the same device as this issue, or empty when none
        // matches or the match has no symptom name.
        symptomString = deviceIssue.Symptoms.FirstOrDefault(
            it => it.DeviceIssue.DeviceId == deviceIssue.DeviceId)?.Symptom?.Name ?? string.Empty;
        // With three assignees A, B and C this gives "A +2", a shorter form than the "A + (2)"
        // that the case constructor produces.
        assignedToString = assignees.Length == 0 ? string.Empty
            : assignees.Length == 1 ? assignees.First()
            : $"{assignees.First()} +{assignees.Length - 1}";
    }

    public ExportCase(SR @case)
    {
        ArgumentNullException.ThrowIfNull(@case);

        var assignees = @case.GetAssignees().Select(it => it.FullName).ToArray();
        var deviceList = @case.GetDevices().ToArray();

        devicesString = string.Empty;
        // Shows the first device name with a count of the rest, so three devices give "First +
        // (2)".
        if (deviceList.Length != 0)
        {
            devicesString = deviceList.First().Name;
            if (deviceList.Length > 1)
            {
                devicesString += $" + ({deviceList.Length - 1})";
            }
        }

        Number = @case.Number ?? string.Empty;
        lastModified = @case.LastModified;
        Summary = @case.Name ?? string.Empty;
        symptomString = @case.Symptoms.FirstOrDefault(
            it => it.Sr.Id == @case.Id)?.Symptom?.Name ?? string.Empty;
        assignedToString = assignees.Length == 0 ? string.Empty
            : assignees.Length == 1 ? assignees.First()
            : $"{assignees.First()} + ({assignees.Length - 1})";
    }

    public SRFieldBehaviorModel? FieldBehaviorModel { get; init; }

    public string Number { get; }

    public string Summary { get; }

    public string Device => !SRFieldBehaviorUtils.IsVisibleBehavior(
        FieldBehaviorModel, Client.SRField.Device)
        ? string.Empty : devicesString;

    public string Symptom => !SRFieldBehaviorUtils.IsVisibleBehavior(
        FieldBehaviorModel, Client.SRField.Symptom)
        ? string.Empty : symptomString;

    public string AssignedTo => !SRFieldBehaviorUtils.IsVisibleBehavior(
        FieldBehaviorModel, Client.SRField.Assignee)
        ? string.Empty : assignedToString;

    /// <summary>
    /// Invariant culture keeps slash separators here regardless of the device locale, so the result
    /// always reads like "03/07/24".
    /// </summary>
    public string Modified => lastModified is null
        ? string.Empty : lastModified.Value.ToString(
            "MM/dd/yy", CultureInfo.InvariantCulture);
}
