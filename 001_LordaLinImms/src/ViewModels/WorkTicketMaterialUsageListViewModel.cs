/*
 * Loads the material usage rows that are not disabled for one work ticket and turns them into list
 * items. RefreshAsync runs the query, reads the material-usage update permission, and hands every
 * row to SetItems as a ResourceUsageModel that points back at the work ticket. Rows are matched on
 * the inherited WorkTicketId, so that property has to be set before a refresh.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

namespace LordaLin.Imms.ViewModels
{
    public sealed class WorkTicketMaterialUsageListViewModel : WorkTicketResourceUsageListViewModel
    {
        public WorkTicketMaterialUsageListViewModel(IAnalyticsManager analyticsManager,
                                                    IViewModelNavigator navigator)
            : base(analyticsManager, navigator) { }

        public override async Task RefreshAsync(DataContext dc,
                                                WT workTicket,
                                                User currentUser,
                                                CancellationToken ct = default)
        {
            List<MaterialUsage> materialUsages = await GetMaterialUsageAsync(dc, ct);
            // The permission is read once per refresh, and that one flag is given to every item,
            // so the list and each of its items agree on whether editing is allowed.
            CanUpdateResourceUsage = Permissions.CanUpdateMaterialUsage;
            SetItems(materialUsages.Select(it => new ResourceUsageModel(it, currentUser, CanUpdateResourceUsage)
            {
                Related = ResourceUsageUpdateModel.RelatedObject.WorkTicket,
                RelatedObjectId = WorkTicketId
            }));
        }

        protected override ResourceUsageModelType GetResourceUsageModelType()
            => ResourceUsageModelType.MaterialUsage;

        public static string LoadingText
            => AppResources.LoadingColonMaterialUsage;

        private Task<List<MaterialUsage>> GetMaterialUsageAsync(DbContext dc, CancellationToken ct)
        {
            // Include(Update) appears twice so that two ThenInclude chains can branch from it, one
            // loading the work ticket's state logicals and one its contract. The cast to WTUpdate
            // means Wt is loaded only for updates of that type. Identity resolution keeps one
            // object per database row, so usages that share a work ticket share one instance of
            // it.
            return dc.Set<MaterialUsage>()
                     .Include(it => it.Cost)
                     .Include(it => it.Model.AvgPrice)
                     .Include(it => it.Update)
                     .ThenInclude(it => ((WTUpdate)it).Wt.Sr.State.Logicals)
                     .Include(it => it.Update)
                     .ThenInclude(it => ((WTUpdate)it).Wt.Contract)
                     .Include(it => it.Update.Sr.Contract)
                     .Where(it => !it.Disabled && it.Update.WtId == WorkTicketId)
                     .AsNoTrackingWithIdentityResolution()
                     .ToListAsync(ct);
        }
    }
}
