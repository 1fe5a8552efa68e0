/*
 * Provides an abstract asset model that adds a reactive custom-fields model to UpdateModel, plus a
 * static check that a chosen status is a dispose-target state while the asset's warranty is still
 * valid.
 */
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Queries;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public abstract partial class BaseAssetModel : UpdateModel, IHasEntityCustomFieldsModel
{
    [Reactive] private EntityCustomFieldsModel customFieldsModel;

    /// <summary>
    /// Determines whether the given status is a <see cref="InventoryLogicalStateType.DisposeTarget" /> state
    /// and the warranty of the asset is valid.
    /// </summary>
    protected static async Task<bool> IsDisposingWithActiveWarrantyAsync(DataContext dc, long assetId, long statusId, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Zero ids are rejected with an exception before any database query runs.
        if (assetId == 0)
        {
            throw new InvalidOperationException(nameof(assetId));
        }

        if (statusId == 0)
        {
            throw new InvalidOperationException(nameof(statusId));
        }

        // The warranty query runs only when statusId is among the dispose-target state ids;
        // otherwise false is returned without it.
        var stateIds = await dc.GetAssetStateIdsByTypeAsync(InventoryLogicalStateType.DisposeTarget.GetEnumMemberAttributeValue(), ct);
        if (!stateIds.Contains(statusId))
        {
            return false;
        }

        return await dc.IsAssetWarrantyValidAsync(assetId, ct);
    }
}
