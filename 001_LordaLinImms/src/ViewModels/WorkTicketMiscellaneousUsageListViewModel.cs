/*
 * Fetches the enabled miscellaneous usage rows recorded against one work ticket and shows them as
 * list items. RefreshAsync queries first, then reads the miscellaneous-expenses update permission
 * and passes it into each ResourceUsageModel it hands to SetItems, with each item pointed back at
 * the work ticket. Rows are matched on the inherited WorkTicketId, which has to be set before
 * refreshing.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Data.Extensions.Permissions;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

namespace LordaLin.Imms.ViewModels
{
    public sealed class WorkTicketMiscellaneousUsageListViewModel : WorkTicketResourceUsageListViewModel
    {
        public WorkTicketMiscellaneousUsageListViewModel(IAnalyticsManager analyticsManager,
                                                         IViewModelNavigator navigator)
            : base(analyticsManager, navigator) { }

        public override ResourceUsageModelType ModelType
            => ResourceUsageModelType.MiscellaneousUsage;

        public static string LoadingText
            => AppResources.LoadingColonMiscellaneousUsage;

        public override async Task RefreshAsync(DataContext dc,
                                                WT workTicket,
                                                User currentUser,
                                                CancellationToken ct = default)
        {
            List<MiscellaneousUsage> miscellaneousUsages = await GetMiscellaneousUsageAsync(dc, ct);
            // The items are built after this assignment, so each one receives the permission value
            // of this refresh.
            CanUpdateResourceUsage = Permissions.CanUpdateMiscellaneousExpenses;
            SetItems(miscellaneousUsages.Select(it => new ResourceUsageModel(it, currentUser, CanUpdateResourceUsage)
            {
                Related = ResourceUsageUpdateModel.RelatedObject.WorkTicket,
                RelatedObjectId = WorkTicketId
            }));
        }

        protected override ResourceUsageModelType GetResourceUsageModelType()
            => ResourceUsageModelType.MiscellaneousUsage;

        private Task<List<MiscellaneousUsage>> GetMiscellaneousUsageAsync(DbContext dc, CancellationToken ct)
        {
            // Unlike the material query, this one loads no model price. Include(Update) is
            // repeated so that two ThenInclude chains can hang off it, and the WTUpdate cast
            // limits the Wt branch to updates of that type. Results are untracked but
            // deduplicated, so related rows that several usages share become one object.
            return dc.Set<MiscellaneousUsage>()
                     .Include(it => it.Cost)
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
