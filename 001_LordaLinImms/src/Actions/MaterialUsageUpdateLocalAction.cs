/*
 * Base for local actions that edit a material usage record. LoadMaterialUsageAsync fetches the row
 * for EntityId with its Update, Model and Cost navigations, and UpdateMaterialUsageFromModel then
 * copies the user's edit model onto that loaded entity, writing through Cost.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public abstract class MaterialUsageUpdateLocalAction<TServerAction, TSnapshot>
    : Queue.EntityUpdateLocalAction<TSnapshot>
    where TServerAction : EntityEditAction<MaterialUsage_DTO>
    where TSnapshot : MaterialUsageUpdateSnapshot<TServerAction>
{
    protected MaterialUsageUpdateLocalAction(IHasUserSession hasUserSession, IFileManager fileManager)
        : base(hasUserSession, fileManager)
    {
    }

    protected virtual Task<MaterialUsage?> LoadMaterialUsageAsync(DataContext dc, CancellationToken ct)
    {
        // FirstOrDefaultAsync yields null when no row matches EntityId, so callers must handle a
        // missing entity.
        return dc.Set<MaterialUsage>()
            .Include(it => it.Update)
            .Include(it => it.Model)
            .Include(it => it.Cost)
            .FirstOrDefaultAsync(it => it.Id == EntityId, ct);
    }

    protected async Task UpdateMaterialUsageFromModel(DataContext dc, MaterialUsage materialUsage,
        ResourceUsageUpdateModel model, CancellationToken ct)
    {
        // Resolves the asset model by key through the context; a null AssetModel, or a key
        // FindAsync cannot find, leaves Model null.
        materialUsage.Model =
            model.AssetModel != null ? await dc.FindAsync<AssetModel>([model.AssetModel.Id], ct) : null;
        materialUsage.Name = model.Name;
        materialUsage.Disabled = model.Disabled;
        materialUsage.Uom = model.Uom;
        materialUsage.Cost!.Amount = model.CostAmount;
        materialUsage.Cost!.Currency = model.CostCurrency;
        materialUsage.ResourceAmount = model.ResourceAmount;
        materialUsage.Description = model.Description;
    }
}
