/*
 * Flattens a case into the string columns of one export row, built either from a full case entity
 * or from a flatter list query result, and names the CsvHelper map that writes them. Both
 * constructors gate the device, location, due date and assignee columns on the field behaviors of
 * the case's current state for its category, leaving hidden ones blank. Null sources become empty
 * strings, dates use a 12-hour clock with seconds, and minute totals become hours with two
 * decimals.
 */
namespace LordaLin.Imms.Models;

#region

using System.Collections.Generic;
using Client;
using CsvHelper.Configuration;
using Data.Entities;
using QueryModels;
using Utilities;

#endregion

/// <summary> This model object represents a service request that is exportable to various file formats. </summary>
public class CaseExportableItemModel : BaseExportableItemModel
{
    /// <summary>
    /// The state behaviors are paired with the case's category in SRFieldBehaviorListModel, which
    /// answers the per-field visibility checks below.
    /// </summary>
    public CaseExportableItemModel(SR @case, IDictionary<SRField, FieldBehavior> currentStateBehaviors)
    {
        var currentStateBehaviorsModel = new SRFieldBehaviorListModel(@case.Category, currentStateBehaviors);

        Number = @case.Number ?? string.Empty;

        CategoryName = @case.Category?.Name ?? string.Empty;

        Status = @case.State?.Name ?? string.Empty;

        Priority = @case.Priority?.Name ?? string.Empty;

        Summary = @case.SummaryTrimmed() ?? string.Empty;

        // Joins device names with ", "; the seed is empty and each step tests for empty, so names
        // A, B and C become "A, B, C" and no devices give an empty string.
        SystemElements = currentStateBehaviorsModel.IsVisibleBehavior(SRField.Device)
            ? @case.GetDevices().Select(x => x.ResolveName).Aggregate(string.Empty, (it, p) => it == string.Empty ? p : it + ", " + p)
            : string.Empty;

        Location = currentStateBehaviorsModel.IsVisibleBehavior(SRField.Location)
            ? @case.Location?.FullPathName ?? string.Empty
            : string.Empty;

        // Address is not gated on the Location behavior, so it is still exported when the location
        // column is blanked.
        Address = @case.Location?.Address?.PlaceAddress ?? string.Empty;

        ReportedOn = @case.ReportedOn?.ToString("MM/dd/yyyy hh:mm:ss tt") ?? string.Empty;

        DueDate = currentStateBehaviorsModel.IsVisibleBehavior(SRField.DueDate)
            ? @case.DueDate?.ToString("MM/dd/yyyy hh:mm:ss tt") ?? string.Empty
            : string.Empty;

        // Blank or whitespace names are dropped before joining, so two assignees with one unnamed
        // yield only the other name.
        Assignee = currentStateBehaviorsModel.IsVisibleBehavior(SRField.Assignee)
            ? string.Join(", ", @case.GetAssignees().Where(x => !string.IsNullOrWhiteSpace(x.FullName)).Select(x => x.FullName))
            : string.Empty;

        Customer = @case.Contract?.Customer?.Name ?? string.Empty;

        Contract = @case.Contract?.Name ?? string.Empty;

        Created = @case.Created?.ToString("MM/dd/yyyy hh:mm:ss tt") ?? string.Empty;

        LastUpdated = @case.LastModified?.ToString("MM/dd/yyyy hh:mm:ss tt") ?? string.Empty;

        // Minutes convert to fractional hours: 90 minutes gives 1.5 hours, written as "1.50" with
        // the current culture's decimal separator.
        TotalActivityTime = $"{TimeSpan.FromMinutes(@case.TotalActivityMinutes).TotalHours:0.00}";

        TotalBillableTime = $"{TimeSpan.FromMinutes(@case.TotalBillableLaborMinutes).TotalHours:0.00}";

        // Custom Fields
        CustomFields = @case.GetCustomFieldValues();
    }

    /// <summary>
    /// Builds the same columns from a query result whose names, devices and assignees already
    /// arrive as flat strings, so no entity navigation is needed.
    /// </summary>
    public CaseExportableItemModel(CaseListExportableQueryModel model, IDictionary<SRField, FieldBehavior> currentStateBehaviors)
    {
        var currentStateBehaviorsModel = new SRFieldBehaviorListModel(model.Category, currentStateBehaviors);

        Number = model.SrNumber ?? string.Empty;

        CategoryName = model.Category?.Name ?? string.Empty;

        Status = model.StateName ?? string.Empty;

        Priority = model.PriorityName ?? string.Empty;

        Summary = model.SrName ?? string.Empty;

        SystemElements = currentStateBehaviorsModel.IsVisibleBehavior(SRField.Device)
            ? JoinValues(model.SrDevices)
            : string.Empty;

        Location = currentStateBehaviorsModel.IsVisibleBehavior(SRField.Location)
            ? model.LocationFullPathName ?? string.Empty
            : string.Empty;

        Address = model.LocationPlaceAddress ?? string.Empty;

        ReportedOn = model.SrReportedOn?.ToString("MM/dd/yyyy hh:mm:ss tt") ?? string.Empty;

        DueDate = currentStateBehaviorsModel.IsVisibleBehavior(SRField.DueDate)
            ? model.SrDueDate?.ToString("MM/dd/yyyy hh:mm:ss tt") ?? string.Empty
            : string.Empty;

        // Assignee names here are joined as given, without the blank-name filter used by the
        // entity constructor.
        Assignee = currentStateBehaviorsModel.IsVisibleBehavior(SRField.Assignee)
            ? JoinValues(model.Assignees)
            : string.Empty;

        Customer = model.ContractCustomerName ?? string.Empty;

        Contract = model.ContractName ?? string.Empty;

        Created = model.SrCreated?.ToString("MM/dd/yyyy hh:mm:ss tt") ?? string.Empty;

        LastUpdated = model.SrLastModified?.ToString("MM/dd/yyyy hh:mm:ss tt") ?? string.Empty;

        TotalActivityTime = $"{TimeSpan.FromMinutes(model.SrTotalActivityMinutes).TotalHours:0.00}";

        TotalBillableTime = $"{TimeSpan.FromMinutes(model.SrTotalBillableLaborMinutes).TotalHours:0.00}";

        CustomFields = model.CustomFields;
    }

    public string Number { get; }

    public string CategoryName { get; }

    public string Status { get; }

    public string Priority { get; }

    public string Summary { get; }

    public string SystemElements { get; }

    public string Location { get; }

    public string Address { get; }

    public string ReportedOn { get; }

    public string DueDate { get; }

    public string Assignee { get; }

    public string Customer { get; }

    public string Contract { get; }

    public string Created { get; }

    public string LastUpdated { get; }

    public string TotalActivityTime { get; }

    public string TotalBillableTime { get; }

    /// <summary>
    /// Returns an empty string for a null sequence. Because each step compares the running text
    /// with empty, leading empty entries vanish: ["", "B"] gives "B", while ["A", "", "C"] gives
    /// "A, , C".
    /// </summary>
    private static string JoinValues(IEnumerable<string> values)
    {
        return values?.Aggregate(string.Empty, (it, p) => it == string.Empty ? p : it + ", " + p) ?? string.Empty;
    }

    /// <summary>
    /// Supplies the CsvHelper ClassMap type that lays out this model's columns.
    /// </summary>
    public override Type ClassMap()
    {
        return typeof(CaseExportableMap);
    }
}

/// <summary> This class provides the localized property names for the CSV file header in a CaseExportableItemModel. </summary>
public sealed class CaseExportableMap : ClassMap<CaseExportableItemModel>
{
    /// <summary>
    /// Registers one column per exported property with a header taken from AppResources, so the
    /// header text is localized; CustomFields gets no column in this map.
    /// </summary>
    public CaseExportableMap()
    {
        // Actual case properties
        Map(m => m.Number, true).Name(AppResources.ItemNumber);
        Map(m => m.CategoryName, true).Name(AppResources.Category);
        Map(m => m.Status, true).Name(AppResources.Status);
        Map(m => m.Priority, true).Name(AppResources.Priority);
        Map(m => m.Summary, true).Name(AppResources.Summary);
        Map(m => m.SystemElements, true).Name(AppResources.SystemElements);
        Map(m => m.Location, true).Name(AppResources.Location);
        Map(m => m.Address, true).Name(AppResources.Address);
        Map(m => m.ReportedOn, true).Name(AppResources.ReportedOn);
        Map(m => m.DueDate, true).Name(AppResources.Due);
        Map(m => m.Assignee, true).Name(AppResources.AssignedTo);
        Map(m => m.Customer, true).Name(AppResources.Customer);
        Map(m => m.Contract, true).Name(AppResources.Contract);
        Map(m => m.Created, true).Name(AppResources.Created);
        Map(m => m.LastUpdated, true).Name(AppResources.LastUpdated);
        Map(m => m.TotalActivityTime, true).Name(AppResources.TotalActivityTimeHours);
        Map(m => m.TotalBillableTime, true).Name(AppResources.TotalBillableTimeHours);
    }
}
