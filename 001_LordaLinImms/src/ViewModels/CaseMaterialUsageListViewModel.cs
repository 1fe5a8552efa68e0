using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Loads the material usage rows for the current case, leaving out disabled rows, and turns them
/// into ResourceUsageModel items. Each item is linked back to the case and carries the user's
/// material update permission. The query also loads cost, the material's average price, and the
/// case's state and contract with each row.
/// </summary>
public sealed class CaseMaterialUsageListViewModel : CaseResourceUsageListViewModel
{
    public CaseMaterialUsageListViewModel(
        IAnalyticsManager analyticsManager,
        IViewModelNavigator navigator
    ) : base(analyticsManager, navigator) { }

    public static string LoadingText => AppResources.LoadingColonMaterialUsage;

    public override async Task RefreshAsync(DataContext dc, SR @case, User currentUser, CancellationToken ct = default)
    {
        var materialUsage = await GetMaterialUsageAsync(dc, ct);

        // The permission is read once before the items are built, so every item gets the same
        // flag. Each item is tagged as belonging to the case identified by CaseId.
        CanUpdateResourceUsage = Permissions.CanUpdateMaterialUsage;
        SetItems(materialUsage.Select(it => new ResourceUsageModel(it, currentUser, CanUpdateResourceUsage)
        {
            Related = ResourceUsageUpdateModel.RelatedObject.Case,
            RelatedObjectId = CaseId
        }));
    }

    protected override ResourceUsageModelType GetResourceUsageModelType() => ResourceUsageModelType.MaterialUsage;

    /// <summary>
    /// Identity resolution without tracking means rows that share the same case, state or contract
    /// get a single instance of it, while nothing is change-tracked.
    /// </summary>
    private Task<List<MaterialUsage>> GetMaterialUsageAsync(DbContext dc, CancellationToken ct) =>
        dc.Set<MaterialUsage>()
            .Include(it => it.Cost)
            .Include(it => it.Model.AvgPrice)
            .Include(it => it.Update.Sr.State.Logicals)
            .Include(it => it.Update.Sr.Contract)
            .Where(it => !it.Disabled && it.Update.SrId == CaseId)
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);
}
