using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Models;

/// <summary>
/// Partial entity that represents a single row in a list of device cases
/// while exposing only information required to populate such a list.
/// </summary>
/// <remarks>
/// This helps to keep the business layer concerns out of the view model
/// in addition to helping with keeping the size of queries/sub-queries to
/// a minimum when retrieving lists of device cases.
/// </remarks>
public sealed class DeviceCaseListModel
{
    public long Id { get; set; }
    public string? CategoryName { get; set; }
    public string? Symptoms { get; set; }
    public string? ReportedOn { get; set; }
    public string? Summary { get; set; }
    public bool IsOpen { get; set; }
    public DateTime? DueDate { get; set; }
    public DateTime? Created { get; set; }
    public DateTime? Updated { get; set; }
    public DateTime? Closed { get; set; }
    /// <summary>
    /// Raw stored color value; the derived ARGB properties below convert it for display.
    /// </summary>
    public int StateColor { get; set; }
    public int PriorityColor { get; set; }
    public MaintenanceCategoryType? CategoryType { get; set; }
    public bool IsLotoCase { get; set; }
    public bool IsLotoLocked { get; set; }
    public CaseCategoryIconKind CategoryIconKind { get; set; }

    /// <summary>
    /// The ARGB color of the status of the device case.
    /// </summary>
    public int StateArgbColor => StateColor.ToArgbColor();

    /// <summary>
    /// The ARGB color of the priority of the device case.
    /// </summary>
    public int PriorityArgbColor => PriorityColor.ToArgbColor();

    /// <summary>
    /// When Symptoms is null or empty only the category name is shown, with no trailing separator;
    /// a null CategoryName becomes an empty string in the concatenation.
    /// </summary>
    public string CaseCategorySymptoms => CategoryName + (string.IsNullOrEmpty(Symptoms) ? string.Empty : " - " + Symptoms);

    /// <summary>
    /// Starts as the shared Empty instance so bindings never see null before a card is assigned.
    /// </summary>
    public CaseCompactCardDisplayModel CompactCard { get; set; } = CaseCompactCardDisplayModel.Empty;
}
