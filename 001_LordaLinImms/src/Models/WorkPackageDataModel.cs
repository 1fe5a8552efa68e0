/*
 * Pairs a collection of work package list rows with an optional summary bar.
 */
namespace LordaLin.Imms.Models;

public sealed class WorkPackageDataModel
{
    public ICollection<WorkPackageListModel> Models { get; set; } = [];

    public EntityListSummaryBarModel? SummaryBarModel { get; set; }
}
