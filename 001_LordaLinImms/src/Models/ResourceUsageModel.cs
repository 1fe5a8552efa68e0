/*
 * Builds a display row for a material usage, a miscellaneous usage or an edit model, and flattens
 * name, amount, cost and currency into formatted strings. A missing cost falls back to 0 and a
 * missing currency falls back to USD. Material cost prefers the asset model's average price scaled
 * by the amount. Rows built from usages are editable only when the caller allows it and the
 * related update permits the current user.
 */
using System.Globalization;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public class ResourceUsageModel : IHasUUID
{
    private readonly string? name;

    public ResourceUsageModelType Type { get; }

    public long? ResourceUsageId { get; }

    public long? ResourceUsageSyncId { get; }

    public string? Uuid { get; set; }

    /// <summary>
    /// A disabled asset model adds a localized "deleted" suffix to the name.
    /// </summary>
    public string Name => AssetModel is { Disabled: true }
        ? name + " (" + AppResources.Deleted + ")"
        : name;

    public AssetModel? AssetModel { get; }

    public bool Disabled { get; }

    public string? Description { get; }

    public MeasureUnit? Uom { get; }

    public decimal Amount => ResourceAmount ?? 0;

    public decimal? ResourceAmount { get; }

    public decimal CostAmount { get; }

    public InternationalCurrency CostCurrency { get; }

    /// <summary>
    /// Invariant culture gives the same number format whatever the device locale is.
    /// </summary>
    public string TotalAmount => CostAmount.ToString(CultureInfo.InvariantCulture);

    public ImmsEntityUpdate? RelatedUpdate { get; }

    public ResourceUsageUpdateModel.RelatedObject? Related { get; init; }

    public long RelatedObjectId { get; init; }

    public string AmountString => $"{Amount.ToString(CultureInfo.InvariantCulture)} {Uom}";

    public string TotalAmountString => TotalAmount + " " + CostCurrency.GetEnumMemberAttributeValue();

    public bool IsEditable { get; }

    public ResourceUsageModel(
        MaterialUsage materialUsage,
        User? currentUser,
        bool canUpdate)
    {
        Type = ResourceUsageModelType.MaterialUsage;
        ResourceUsageId = materialUsage.Id;
        ResourceUsageSyncId = materialUsage.SyncId;
        Uuid = materialUsage.Uuid;
        name = materialUsage.Name ?? materialUsage.Model?.Name;
        AssetModel = materialUsage.Model;
        Disabled = materialUsage.Disabled;
        Description = materialUsage.Description;
        Uom = materialUsage.Uom;
        ResourceAmount = materialUsage.ResourceAmount;
        // This must follow the ResourceAmount assignment because GetCostAmount reads that value.
        CostAmount = GetCostAmount(materialUsage);
        CostCurrency = materialUsage.Cost?.Currency ?? InternationalCurrency.Usd;
        RelatedUpdate = materialUsage.Update;
        // The row is not editable when there is no related update.
        IsEditable = canUpdate && materialUsage.Update?.CanEdit(currentUser) is true;
    }

    public ResourceUsageModel(
        MiscellaneousUsage miscellaneousUsage,
        User? currentUser,
        bool canUpdate)
    {
        Type = ResourceUsageModelType.MiscellaneousUsage;
        ResourceUsageId = miscellaneousUsage.Id;
        ResourceUsageSyncId = miscellaneousUsage.SyncId;
        Uuid = miscellaneousUsage.Uuid;
        name = miscellaneousUsage.Name;
        AssetModel = null;
        Disabled = miscellaneousUsage.Disabled;
        Description = miscellaneousUsage.Description;
        Uom = miscellaneousUsage.Uom;
        ResourceAmount = miscellaneousUsage.ResourceAmount;
        CostAmount = miscellaneousUsage.Cost?.Amount ?? 0;
        CostCurrency = miscellaneousUsage.Cost?.Currency ?? InternationalCurrency.Usd;
        RelatedUpdate = miscellaneousUsage.Update;
        IsEditable = canUpdate && miscellaneousUsage.Update?.CanEdit(currentUser) is true;
    }

    public ResourceUsageModel(ResourceUsageUpdateModel model)
    {
        ResourceUsageId = model.ResourceUsageId;
        ResourceUsageSyncId = model.ResourceUsageSyncId;
        Type = model.Type;
        Uuid = model.Uuid;
        name = model.Name;
        AssetModel = model.AssetModel;
        Disabled = model.Disabled;
        Description = model.Description;
        Uom = model.Uom;
        ResourceAmount = model.ResourceAmount;
        CostAmount = model.CostAmount ?? 0;
        CostCurrency = model.CostCurrency ?? InternationalCurrency.Usd;
        // Rows built from an edit model are always editable and carry no related update.
        IsEditable = true;
    }

    private decimal GetCostAmount(MaterialUsage materialUsage)
    {
        // The average-price path applies only when the average price is positive and the amount is
        // known.
        if (materialUsage.Model?.AvgPrice is
            {
                Amount: > 0 and var averagePriceAmount
            }
            && ResourceAmount is { } resourceAmount)
        {
            // For example, an average price of 10, an amount of 3 and a per-SKU amount of 2 give
            // 10 * 3 / 2 = 15. A missing per-SKU amount counts as 1.
            var perSku = materialUsage.Model.PerSKUAmount ?? 1;

            return averagePriceAmount * resourceAmount / perSku;
        }

        // Otherwise the recorded cost amount is used, or 0 when there is none.
        return materialUsage.Cost?.Amount ?? 0;
    }
}
