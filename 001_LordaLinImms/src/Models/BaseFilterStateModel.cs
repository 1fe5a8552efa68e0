/*
 * An exportable filter-state summary with status colour, completion counts and a virtual reactive
 * flag marking when data calculation is complete.
 */
using ReactiveUI.SourceGenerators;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.PdfGenerator;

namespace LordaLin.Imms.Models;

public abstract partial class BaseFilterStateModel : BaseExportItem
{
    [Reactive(Inheritance = InheritanceModifier.Virtual)]
    private bool isDataCalculationComplete;

    public long Id { get; set; }

    public string Name { get; set; }

    public int StatusColor { get; set; }

    public int StatusArgbColor => StatusColor.ToArgbColor();

    public int CompletedItemsCount { get; set; }

    public int TotalItemsCount { get; set; }

    /// <summary>
    /// Integer division truncates, so 2 of 3 done gives "66%", and a zero total gives "0%" instead
    /// of dividing by zero.
    /// </summary>
    public string CompletedItemsPercentage => TotalItemsCount > 0 ?
        $"{100 * CompletedItemsCount / TotalItemsCount}%" :
        "0%";
}
