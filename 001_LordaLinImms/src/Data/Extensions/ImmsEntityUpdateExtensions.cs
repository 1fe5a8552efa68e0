using LordaLin.Imms.Data.Entities;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

namespace LordaLin.Imms.Data.Extensions;

/// <summary>
/// The filters of a case's update list (<see cref="ViewModels.UpdateFilterOptions"/>): case
/// updates, work ticket updates, work ticket comments (no state change, only text), or all.
/// </summary>
public static class ImmsEntityUpdateExtensions
{
    public static IQueryable<ImmsEntityUpdate> GetSrUpdates(this IQueryable<ImmsEntityUpdate> query) =>
        query.Where(it => it is SRUpdate);

    public static IQueryable<ImmsEntityUpdate> GetWtUpdates(this IQueryable<ImmsEntityUpdate> query) =>
        query.Where(it => it is WTUpdate && (it.StateUpdate != null || it.Files.Any() || it.Description == null || it.Description == string.Empty));

    public static IQueryable<ImmsEntityUpdate> GetWtComments(this IQueryable<ImmsEntityUpdate> query) =>
        query.Where(it => it is WTUpdate && it.StateUpdate == null && !it.Files.Any() && it.Description != null && it.Description != string.Empty);

    public static IQueryable<ImmsEntityUpdate> GetAllSrOrAllWtUpdates(this IQueryable<ImmsEntityUpdate> query) =>
        query.Where(it => it is SRUpdate || it is WTUpdate);

    /// <summary>Case and work ticket updates that show something: a new state, a file or text.</summary>
    public static IQueryable<ImmsEntityUpdate> GetVisibleCaseOrWorkTicketUpdates(this IQueryable<ImmsEntityUpdate> query) =>
        query.Where(it => (it is SRUpdate || it is WTUpdate) &&
            (it.StateUpdate!.Transition.Target != null || it.Files.Any() || (it.Description != null && it.Description != string.Empty)));
}
