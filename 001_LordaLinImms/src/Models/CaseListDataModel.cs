/*
 * Groups the data for a case list view: summary bar, rows, segments, categories and exportable
 * items, with each collection starting empty.
 */
using System.Collections.Generic;

namespace LordaLin.Imms.Models;

public sealed class CaseListDataModel
{
    public EntityListSummaryBarModel? SummaryBarModel { get; set; }
    public ICollection<CaseListModel> Models { get; set; } = [];
    public ICollection<Segment> Segments { get; set; } = [];
    public ICollection<CaseCategoryListModel> Categories { get; set; } = [];
    public ICollection<CaseExportableItemModel> ExportableModels { get; set; } = [];
}
