/*
 * Loads the update history of one work ticket for the current user, returning null when the
 * ticket, its contract or that contract's user cannot be found. Updates are projected to models
 * inside the query, with FileManager passed to each conversion, and returned alongside whether the
 * user may add an update.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using static LordaLin.Imms.Models.BaseUpdateListModel;
using LordaLin.Imms.Utilities;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

namespace LordaLin.Imms.Actions;

public sealed class GetWorkTicketUpdateListDataAction : WorkTicketAction, IDataAction<WorkTicketUpdateListModel>
{
    /// <summary>
    /// This class never assigns it; it is passed as is into every update model conversion.
    /// </summary>
    public IFileManager FileManager { get; set; }

    public async Task<WorkTicketUpdateListModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        var workTicket = await GetWorkTicketAsync(dc, ct);
        // The null-conditional covers both a missing ticket and a ticket without a contract in one
        // check.
        if (workTicket?.Contract is null) return null;

        var user = await UserQueries.GetUserForSyncIdContractAsync(dc, UserId, workTicket.Contract.Id, ct);
        if (user is null) return null;

        var workTicketType = typeof(WT);
        var updateModels = await dc.Set<WTUpdate>().GetUpdates(WorkTicketId)
            .AsNoTracking()
            .Select(it => it.ToUpdateModel(FileManager, workTicketType))
            .ToListAsync(ct);

        return new WorkTicketUpdateListModel
        {
            CanCreateUpdate = user.CanUpdateWorkTicket(workTicket),
            UpdateModels = updateModels,
        };
    }
}
