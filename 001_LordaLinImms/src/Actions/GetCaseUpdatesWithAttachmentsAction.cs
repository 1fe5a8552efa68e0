/*
 * Collects the updates of a case that carry at least one file, both for the case itself and for
 * its work tickets. Case updates are queried first. The case's work ticket IDs are then loaded and
 * used to fetch those tickets' updates with files. The two lists are joined with case updates
 * first and are not re-sorted.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using static LordaLin.Imms.Models.BaseUpdateListModel;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;
using UpdateModel = LordaLin.Imms.Models.BaseUpdateListModel.UpdateModel;

namespace LordaLin.Imms.Actions;

public sealed class GetCaseUpdatesWithAttachmentsAction(IFileManager fileManager) : CaseAction(fileManager),
    IDataAction<List<UpdateModel>>
{
    public async Task<List<UpdateModel>> Execute(DataContext dc, CancellationToken ct = default)
    {
        var caseUpdates = await dc.Set<SRUpdate>()
            .GetUpdates(CaseId)
            .AsNoTracking()
            .Where(it => it.Files.Any())
            .Select(it => it.ToUpdateModel(FileManager))
            .ToListAsync(ct);

        var workTicketIds = await GetWorkTicketIds(dc, ct);

        var updates = await dc.Set<WTUpdate>()
            .GetUpdates(workTicketIds)
            .AsNoTracking()
            .Where(it => it.Files.Any())
            .Select(it => it.ToUpdateModel(FileManager))
            .ToListAsync(ct);

        caseUpdates.AddRange(updates);

        return caseUpdates;
    }

    /// <summary>
    /// Reads the IDs into memory for the second query to filter on; an empty set means the case has
    /// no work tickets.
    /// </summary>
    private Task<HashSet<long>> GetWorkTicketIds(DbContext dc, CancellationToken ct)
    {
        return dc.Set<WT>()
            .Where(it => it.SrId == CaseId)
            .Select(it => it.Id)
            .ToHashSetAsync(ct);
    }
}
