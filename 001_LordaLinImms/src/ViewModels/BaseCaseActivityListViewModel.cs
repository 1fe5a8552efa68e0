/*
 * Loads the activities, contract and case summary for one service request whose id is in CaseId,
 * through the overrides the base activity list calls. Each query filters on CaseId, so it must be
 * set before the base class loads anything. RefreshAsync ignores its case and user arguments and
 * reloads through the base update method.
 */
using Microsoft.EntityFrameworkCore;

using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public abstract class BaseCaseActivityListViewModel(IViewModelNavigator navigator, IHasUserSession hasUserSession, IAnalyticsManager analyticsManager, IDataActionExecutor dataActionExecutor) : BaseActivityListViewModel(navigator, hasUserSession, analyticsManager, dataActionExecutor), IRefreshableCaseTimeAndMaterialsViewModel
{
    /// <summary>
    /// An id that matches no case gives a null case model, contract id 0 and an empty activity
    /// list.
    /// </summary>
    public long CaseId { get; set; }

    protected override async Task<ActivityRelatedObjectModel> GetActivityRelatedObjectModel(DataContext dc, CancellationToken ct) 
    {
        var @case = await dc.Set<SR>()
            .AsNoTrackingWithIdentityResolution()
            .GetDetailsForList()
            .FirstOrDefaultAsync(it => it.Id == CaseId, ct);
        // The instance setting is queried only when the case exists.
        var srInstanceSetting = @case != null ? await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct) : null;
        return new ActivityRelatedObjectModel 
        {
            RelatedObjectType = ActivityRelatedObjectType.ServiceRequest, 
            CaseListModel = @case != null ? new CaseListModel(@case, @case.State?.IsOpen ?? false, instanceSetting: srInstanceSetting) 
            { 
                FieldBehaviorModel = new SRFieldBehaviorListModel(@case.Category, SRCategoryStateFieldBehaviorQueries.GetSRCategoryStateFieldBehaviors(dc, @case), false) 
            } : null
        };
    }

    public Task RefreshAsync(DataContext dc, SR @case, User user, CancellationToken ct = default) => UpdateActivityModelsForEntityAsync(dc, ct);

    protected override Task<long> GetContractId(DbContext dc, CancellationToken ct) => 
        dc.Set<SR>()
            .Where(it => it.Id == CaseId && it.ContractId.HasValue)
            .Select(it => it.ContractId!.Value)
            .FirstOrDefaultAsync(ct);

    protected override Task<List<Activity>> GetActivitiesForEntity(DbContext dc, CancellationToken ct) => 
        dc.Set<Activity>()
            .GetActivityDetails()
            .Where(it => it.SrId == CaseId && !it.Disabled)
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);
}
