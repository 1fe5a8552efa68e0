/*
 * Base for local actions that edit a miscellaneous usage record. The loader fetches the row for
 * EntityId with its Update and Cost, and UpdateMiscellaneousUsageFromModel copies the edit model
 * onto it, writing through the loaded Cost.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public abstract class MiscellaneousUsageUpdateLocalAction<TServerAction, TSnapshot>
    : Queue.EntityUpdateLocalAction<TSnapshot>
    where TServerAction : EntityEditAction<MiscellaneousUsage_DTO>
    where TSnapshot : MiscellaneousUsageUpdateSnapshot<TServerAction>
{
    protected MiscellaneousUsageUpdateLocalAction(IHasUserSession hasUserSession, IFileManager fileManager)
        : base(hasUserSession, fileManager)
    {
    }

    protected virtual Task<MiscellaneousUsage> LoadMiscellaneousUsageAsync(
        DataContext dc, CancellationToken ct)
    {
        // FirstAsync throws when no row matches EntityId, so a missing record fails the action
        // instead of returning null.
        return dc.Set<MiscellaneousUsage>()
            .Include(it => it.Update)
            .Include(it => it.Cost)
            .FirstAsync(it => it.Id == EntityId, ct);
    }

    protected void UpdateMiscellaneousUsageFromModel(MiscellaneousUsage miscellaneousUsage, ResourceUsageUpdateModel model)
    {
        // Unlike material usages there is no asset model link; only name, flag, unit, cost, amount
        // and description are copied.
        miscellaneousUsage.Name = model.Name;
        miscellaneousUsage.Disabled = model.Disabled;
        miscellaneousUsage.Uom = model.Uom;
        miscellaneousUsage.Cost!.Amount = model.CostAmount;
        miscellaneousUsage.Cost!.Currency = model.CostCurrency;
        miscellaneousUsage.ResourceAmount = model.ResourceAmount;
        miscellaneousUsage.Description = model.Description;
    }
}
