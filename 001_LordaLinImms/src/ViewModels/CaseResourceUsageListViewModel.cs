/*
 * Base for lists of resource usage that belong to a case. Subclasses supply the refresh logic and
 * the usage type, and this class attaches that type and the case link to each usage record being
 * prepared for creation.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using System.Threading;

namespace LordaLin.Imms.ViewModels;

public abstract class CaseResourceUsageListViewModel : ResourceUsageListViewModel, IRefreshableCaseTimeAndMaterialsViewModel
{
    protected CaseResourceUsageListViewModel(IAnalyticsManager analyticsManager, IViewModelNavigator navigator)
        : base(analyticsManager, navigator)
    {
    }

    public long CaseId { get; set; }

    public abstract Task RefreshAsync(DataContext dc, SR @case, User currentUser, CancellationToken ct = default);

    protected abstract ResourceUsageModelType GetResourceUsageModelType();

    /// <summary>
    /// Points the record at the case named by CaseId, with the subclass's usage type. CaseId must
    /// be set first, or the record is linked to id 0.
    /// </summary>
    protected override void UpdateResourceUsageUpdateModelForCreateDisplay(ResourceUsageUpdateModel resourceUsageUpdateModel)
    {
        resourceUsageUpdateModel.Related = ResourceUsageUpdateModel.RelatedObject.Case;
        resourceUsageUpdateModel.RelatedObjectId = CaseId;
        resourceUsageUpdateModel.Type = GetResourceUsageModelType();
    }
}
