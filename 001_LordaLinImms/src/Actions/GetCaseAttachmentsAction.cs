/*
 * Collects update models for a case: the case's own updates come first, then updates of every work
 * ticket whose SrId equals the case id, each converted with the file manager.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Action to retrieve case attachments.
/// </summary>
public class GetCaseAttachmentsAction(IFileManager fileManager)
    : CaseAction(fileManager), IDataAction<List<BaseUpdateListModel.UpdateModel>>
{
    /// <inheritdoc />
    public async Task<List<BaseUpdateListModel.UpdateModel>> Execute(DataContext dc, CancellationToken ct = default)
    {
        var caseUpdates = await dc.Set<SRUpdate>().GetUpdates(this.CaseId)
            .AsNoTracking()
            .Select(it => it.ToUpdateModel(this.FileManager))
            .ToListAsync(ct);

        // Ticket ids are fetched in a separate query into a set, which removes duplicates before
        // they filter the work ticket updates.
        var workTicketIds = await this.GetWorkTicketIdsAsync(dc, ct);

        var wtUpdates = await dc.Set<WTUpdate>()
            .GetUpdates(workTicketIds)
            .AsNoTracking()
            .Select(it => it.ToUpdateModel(this.FileManager))
            .ToListAsync(ct);

        // Appending keeps case updates ahead of ticket updates, and no sorting across the two
        // lists is done.
        caseUpdates.AddRange(wtUpdates);

        return caseUpdates;
    }
    
    private Task<HashSet<long>> GetWorkTicketIdsAsync(DataContext dc, CancellationToken ct)
    {
        return dc.Set<WT>()
            .Where(it => it.SrId == this.CaseId)
            .Select(it => it.Id)
            .ToHashSetAsync(ct);
    }
}
