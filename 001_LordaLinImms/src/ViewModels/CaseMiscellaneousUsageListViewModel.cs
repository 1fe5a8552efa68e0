using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Loads the miscellaneous expense rows for the current case, leaving out disabled rows, and turns
/// them into ResourceUsageModel items. Each item is linked back to the case by CaseId and carries
/// the user's miscellaneous expense permission. Unlike the material variant, the query loads no
/// model price, only the cost and the case's state and contract. Both ModelType and
/// GetResourceUsageModelType report MiscellaneousUsage.
/// </summary>
public sealed class CaseMiscellaneousUsageListViewModel : CaseResourceUsageListViewModel
{
    public CaseMiscellaneousUsageListViewModel(
        IAnalyticsManager analyticsManager,
        IViewModelNavigator navigator
    ) : base(analyticsManager, navigator) { }

    public override ResourceUsageModelType ModelType => ResourceUsageModelType.MiscellaneousUsage;

    public static string LoadingText => AppResources.LoadingColonMiscellaneousUsage;

    public override async Task RefreshAsync(DataContext dc, SR @case, User currentUser, CancellationToken ct = default)
    {
        List<MiscellaneousUsage> miscellaneousUsage = await GetMiscellaneousUsageAsync(dc, ct);

        // The permission is read once before the items are built, so every item gets the same
        // update flag.
        CanUpdateResourceUsage = Permissions.CanUpdateMiscellaneousExpenses;
        SetItems(miscellaneousUsage.Select(it => new ResourceUsageModel(it, currentUser, CanUpdateResourceUsage)
        {
            Related = ResourceUsageUpdateModel.RelatedObject.Case,
            RelatedObjectId = CaseId
        }));
    }

    protected override ResourceUsageModelType GetResourceUsageModelType() => ResourceUsageModelType.MiscellaneousUsage;

    /// <summary>
    /// Filters on the update's SrId matching CaseId. Identity resolution without tracking shares
    /// one instance of each related case, state and contract across the loaded rows.
    /// </summary>
    private async Task<List<MiscellaneousUsage>> GetMiscellaneousUsageAsync(DbContext dc, CancellationToken ct) =>
        await dc.Set<MiscellaneousUsage>()
            .Include(it => it.Cost)
            .Include(it => it.Update.Sr.State.Logicals)
            .Include(it => it.Update.Sr.Contract)
            .Where(it => !it.Disabled && it.Update.SrId == CaseId)
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);
}
