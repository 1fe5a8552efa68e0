/*
 * Carries one flattened case row as a query returns it: the case's own dates, counts, name and
 * number, its drawing pin position, and columns taken from its contract, creator, updater, state,
 * category, priority and location.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models.QueryModels;

public class CaseListQueryModel
{
    public long SrId { get; init; }
    public DateTime? SrClosed { get; init; }
    public DateTime? SrCreated { get; init; }
    public DateTime? SrDueDate { get; init; }
    public DateTime? SrLastModified { get; init; }
    public long? SrAllTasksCount { get; init; }
    public string SrName { get; init; }
    public string SrNumber { get; init; }
    /// <summary>
    /// Unlike the init-only columns, the device names are settable, so they can be filled in on the
    /// row after the query has built it.
    /// </summary>
    public List<string> SrDevices { get; set; }
    public DateTime? SrReportedOn { get; init; }
    public bool HasDrawingPin { get; init; }
    /// <summary>
    /// The pin coordinates are non-nullable floats, so a row without a pin still holds numbers
    /// here; check HasDrawingPin before using them.
    /// </summary>
    public float SrDrawingPinX { get; init; }
    public float SrDrawingPinY { get; init; }

    public long? ContractId { get; init; }
    public string ContractCalendarTimeZoneId { get; init; }

    public long? CreatedById { get; init; }
    public long? UpdatedById { get; init; }

    public long? StateId { get; init; }
    public string StateName { get; init; }
    public int StateColor { get; init; }
    public int? StateOrder { get; init; }
    public bool IsCancelled { get; init; }
    public bool IsClosed { get; init; }
    public bool IsSuspended { get; init; }

    public long? CategoryId { get; init; }
    public MaintenanceCategoryType? CategoryType { get; init; }
    public SRCategory Category { get; init; }

    public long? PriorityId { get; init; }
    public int PriorityColor { get; init; }
    public int PriorityNum { get; init; }

    public long? LocationId { get; init; }
    public string LocationName { get; init; }
}
