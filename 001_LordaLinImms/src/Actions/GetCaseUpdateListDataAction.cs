/*
 * Builds the update list for one case. It loads the case and the current user, checks whether the
 * user may add an update, then fetches and maps the case's updates. One base query is narrowed
 * according to UpdateFilterOptions, sorted newest first and read without tracking. Each resulting
 * entity is then mapped to an UpdateModel in the same order.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using static LordaLin.Imms.Models.BaseUpdateListModel;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;
using UpdateModel = LordaLin.Imms.Models.BaseUpdateListModel.UpdateModel;

namespace LordaLin.Imms.Actions;

/// <summary>
///     Get the list of updates for a specific case from the database
/// </summary>
public sealed class GetCaseUpdateListDataAction(IFileManager fileManager)
    : CaseAction(fileManager), IDataAction<CaseUpdateListModel>
{
    /// <summary>
    /// Selects the branch of the switch in GetAllCaseUpdatesAsync; if it is left unset, only case
    /// updates are shown.
    /// </summary>
    public UpdateFilterOptions UpdateFilterOptions { get; init; } = UpdateFilterOptions.CaseUpdates;

    public async Task<CaseUpdateListModel?> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        // An already cancelled token stops the action here, before any database call.
        ct.ThrowIfCancellationRequested();

        var @case = await GetCaseAsync(dc, ct);
        // A missing case yields null for the caller to handle, whereas a missing user below
        // throws.
        if (@case == null)
        {
            return null;
        }
        var user = await GetUserAsync(dc, ct) ?? throw new InvalidOperationException("user");
        var updates = await GetAllCaseUpdatesAsync(dc, ct);

        return new CaseUpdateListModel
        {
            CanCreateUpdate = user.CanCreateCaseUpdate(@case),
            UpdateModels = updates,
        };
    }

    private async Task<List<UpdateModel>> GetAllCaseUpdatesAsync(DataContext dc, CancellationToken ct)
    {
        // The includes load the related records that the mapping reads. The filter keeps only this
        // case's rows and drops updates whose state change has an undone record; updates with no
        // state change are kept.
        var queryable = dc.Set<ImmsEntityUpdate>()
            .Include(it => it.Sr)
            .Include(it => it.Wt)
            .Include(it => it.CreatedBy)
            .Include(it => it.StateUpdate).ThenInclude(it => it.Transition).ThenInclude(it => it.Target)
            .Include(it => it.StateUpdate).ThenInclude(it => it.Reason)
            .Include(it => it.Files).ThenInclude(it => it.MetaData)
            .Where(it =>
                it.SrId == CaseId &&
                (it.StateUpdate == null || it.StateUpdate.UndoneRecord == null));

        // Every branch applies the same ordering and no-tracking read. Any value other than the
        // four handled options throws ArgumentOutOfRangeException.
        return UpdateFilterOptions switch
        {
            // Only show _case_ updates
            UpdateFilterOptions.CaseUpdates => DoGetUpdateModelsFromUpdates(await queryable
                .GetSrUpdates()
                .OrderByDescending(it => it.Created)
                .AsNoTracking()
                .ToListAsync(ct)),

            // Work ticket updates (non-comments/labour)
            UpdateFilterOptions.AllWorkTicketUpdates => DoGetUpdateModelsFromUpdates(await queryable
                .GetWtUpdates()
                .OrderByDescending(it => it.Created)
                .AsNoTracking()
                .ToListAsync(ct)),

            // Work ticket comments
            UpdateFilterOptions.AllWorkTicketComments => DoGetUpdateModelsFromUpdates(await queryable
                .GetWtComments()
                .OrderByDescending(it => it.Created)
                .AsNoTracking()
                .ToListAsync(ct)),

            // All updates (or 'case history')
            UpdateFilterOptions.AllUpdates => DoGetUpdateModelsFromUpdates(await queryable
                .GetAllSrOrAllWtUpdates()
                .OrderByDescending(it => it.Created)
                .AsNoTracking()
                .ToListAsync(ct)),

            _ => throw new ArgumentOutOfRangeException(),
        };
    }

    private List<UpdateModel> DoGetUpdateModelsFromUpdates<T>(List<T> updates)
        where T : ImmsEntityUpdate
    {
        var updateModels = new List<UpdateModel>();
        // Updates that are neither SRUpdate nor WTUpdate are skipped without error, so the result
        // can be shorter than the input. Query order is preserved.
        foreach (var update in updates)
        {
            if (update is SRUpdate sru)
            {
                updateModels.Add(sru.ToUpdateModel(FileManager, typeof(SR)));
            }
            else if (update is WTUpdate wtu)
            {
                updateModels.Add(wtu.ToUpdateModel(FileManager, typeof(WT)));
            }
        }
        return updateModels;
    }
}
