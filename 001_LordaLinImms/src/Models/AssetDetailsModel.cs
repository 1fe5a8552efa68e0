/*
 * Builds a read-only display snapshot of one asset entity for the UI. The constructor copies or
 * derives every value once, including state and confirmation colors, lifetime hour summaries and
 * the window title. The many string properties then format those stored values on each read, using
 * localized fallbacks or empty strings when data is missing. Only IsConfirmed and Title are
 * generated reactive properties; DeviceId and DeviceResolveName are plain settable properties, and
 * everything else is fixed after construction.
 */
using System.Globalization;
using System.Text;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public sealed partial class AssetDetailsModel : BaseShouldReloadModel, IAssetModel
{
    public long Id { get; }
    public long? SyncId { get; }
    public string Uuid { get; }
    public string Name { get; }
    public Organization? Make { get; }
    public AssetModel? Model { get; }
    public AssetState? State { get; }
    public int StateArgbColor { get; }
    public AssetCategory? Category { get; }
    public AssetType? Type { get; }
    public AssetClass? AssetClass { get; }
    public AssetConditionCode? ConditionCode { get; }
    public DateTime? Manufactured { get; }
    public DateTime? Expires { get; }
    public string? SerialNumber { get; }
    public Organization? Owner { get; }
    public string? Tag { get; }
    public string? Job { get; }
    public string? CostCode { get; }
    public IEnumerable<Contract> Contracts { get; }
    public DateTime? Created { get; }
    public DateTime? Updated { get; }
    public DateTime? Confirmed { get; }
    public int ConfirmArgbColor { get; }
    public User? ConfirmedBy { get; }
    public string? ServiceHours { get; }
    public string? UsefulHours { get; }
    public Location? Location { get; }
    public long? DeviceId { get; set; }
    public string? DeviceResolveName { get; set; }
    public User? AssignedTo { get; }
    public string? Description { get; }
    public Purchase? Purchase { get; }
    public Warranty? Warranty { get; }
    public bool IsConsumable { get; }
    
    [Reactive] private bool isConfirmed;
    [Reactive] private string title;

    /// <summary>
    /// Recomputed on every read from Make, Model and Tag; the constructor reads it to build Title.
    /// </summary>
    public string SectionTitle => GetHeaderSectionTitle();
    
    public string ContractNames => string.Join(", ", Contracts.Select(it => it.Name));

    public bool HasLocation => Location != null;

    public bool HasDevice => DeviceId.HasValue;

    /// <summary>
    /// False only when all four purchase strings are null, empty or whitespace, which includes the
    /// case where Purchase itself is null.
    /// </summary>
    public bool HasPurchaseInformation => !(string.IsNullOrWhiteSpace(PurchaseOrder)
                                            && string.IsNullOrWhiteSpace(PurchaseDate) 
                                            && string.IsNullOrWhiteSpace(PurchasePrice) 
                                            && string.IsNullOrWhiteSpace(PurchaseNotes));

    public bool HasWarrantyInformation => !(string.IsNullOrWhiteSpace(WarrantyCost)
                                            && string.IsNullOrWhiteSpace(WarrantyStart) 
                                            && string.IsNullOrWhiteSpace(WarrantyEnd)
                                            && string.IsNullOrWhiteSpace(WarrantyNotes));

    public AssetDetailsModel(Asset asset, InstanceSetting? instanceSetting = null)
    {
        Id = asset.Id;
        SyncId = asset.SyncId;
        Uuid = asset.Uuid;
        Name = asset.Name;
        Make = asset.Model?.Manufacturer;
        Model = asset.Model;
        State = asset.State;
        // An asset with no state gets color value 0.
        StateArgbColor = asset.State?.GetStateArgbColor() ?? 0;
        Category = asset.Model?.Type?.Category;
        Type = asset.Model?.Type;
        AssetClass = Category?.Type;
        ConditionCode = asset.ConditionCode;
        Manufactured = asset.Manufactured;
        Expires = asset.Expires;
        SerialNumber = asset.SerialNum;
        Owner = asset.Owner;
        Tag = asset.Tag;
        Job = asset.Job;
        CostCode = asset.CostCode;
        // A deferred LINQ query over the entity's contract links that keeps only active contracts;
        // it is re-run each time it is enumerated, for example by every read of ContractNames.
        Contracts = asset.Contracts.Select(it => it.Contract).Where(it => it.IsActive);
        Created = asset.Created;
        Updated = asset.Updated;
        Confirmed = asset.Confirmed;
        ConfirmArgbColor = asset.Confirmed.GetConfirmArgbColor();
        ConfirmedBy = asset.ConfirmBy;
        // Null hours count as 0, and the lifetime falls back from the model's value to the
        // instance setting and then to 0, in which case no percentage is shown.
        ServiceHours = GetHours(asset.ServiceHours ?? 0, asset.Model?.ServiceLifetime ?? instanceSetting?.AssetModelLifetimeServiceHours ?? 0);
        UsefulHours = GetHours(asset.UsefulHours ?? 0, asset.Model?.UsefulLifetime ?? instanceSetting?.AssetModelLifetimeUsefulHours ?? 0);
        Location = asset.Location;
        AssignedTo = asset.AssignedTo;
        Description = asset.Description;
        Purchase = asset.Purchase;
        Warranty = asset.Warranty;

        // Confirmation is inferred solely from the presence of a Confirmed timestamp.
        IsConfirmed = asset.Confirmed.HasValue;
        IsConsumable = asset.IsConsumable;
        
        // Must stay after the Make, Model and Tag assignments, because SectionTitle reads them.
        Title = $"{AppResources.AssetColon} {SectionTitle}";
    }
    
    /// <summary>
    /// A 12-hour clock with an AM/PM designator; "/" in the pattern is replaced by the current
    /// culture's date separator.
    /// </summary>
    public string CreatedString => Created?.ToString("MM/dd/yy hh:mm tt") ?? AppResources.NotAvailable;

    public string UpdatedString => Updated?.ToString("MM/dd/yy hh:mm tt") ?? AppResources.NotAvailable;

    public string ManufacturedString => Manufactured?.ToString("MM/dd/yy") ?? string.Empty;

    public string ExpiresString => Expires?.ToString("MM/dd/yy") ?? string.Empty;

    public string AssignedToName => AssignedTo?.FullName ?? string.Empty;

    /// <summary>
    /// Prefers the full hierarchical path and falls back to the plain name.
    /// </summary>
    public string LocationName => Location?.FullPathName ?? Location?.Name ?? string.Empty;

    public string ConfirmedText => Confirmed?.ToString("MM/dd/yy") ?? AppResources.NotConfirmed;

    public string TypeName => Type?.Name ?? AppResources.NotAvailable;

    public string CategoryName => Category?.Name ?? AppResources.NotAvailable;

    public string StateName => State?.Name ?? AppResources.NotAvailable;

    public string PurchaseOrder => Purchase?.PurchaseOrder ?? string.Empty;

    public string PurchasePrice => Purchase?.PurchasePrice?.ToString(true) ?? string.Empty;

    public string PurchaseDate => Purchase?.PurchaseDate?.ToString("MM/dd/yy") ?? string.Empty;

    public string PurchaseNotes => Purchase?.PurchaseNotes ?? string.Empty;

    public string WarrantyCost => Warranty?.WarrantyCost?.ToString(true) ?? string.Empty;

    public string WarrantyStart => Warranty?.WarrantyStart?.ToString("MM/dd/yy") ?? string.Empty;

    public string WarrantyEnd => Warranty?.WarrantyEnd?.ToString("MM/dd/yy") ?? string.Empty;

    public string WarrantyNotes => Warranty?.WarrantyNotes ?? string.Empty;
    
    /// <summary>
    /// Joins the available parts with spaces, such as make "X", model "Y" and tag "7" giving "X Y"
    /// followed by the tag label, a colon and "7"; with none present it returns an empty string.
    /// </summary>
    private string GetHeaderSectionTitle()
    {
        var strings = new List<string>(3);
        // Make and model are skipped only when their names are null, so an empty name is still
        // added, while the tag is also skipped when blank.
        if (Make?.Name != null)
        {
            strings.Add(Make.Name);
        }

        if (Model?.Name != null)
        {
            strings.Add(Model.Name);
        }

        if (!string.IsNullOrWhiteSpace(Tag))
        {
            strings.Add($"{AppResources.Tag}: {Tag}");
        }

        return string.Join(" ", strings);
    }

    /// <summary>
    /// Produces the hours, the OfLowercase resource text and the lifetime, plus a percentage when
    /// there is a lifetime; for example 150 and 600 give "150 … 600 (25.00%)".
    /// </summary>
    private static string GetHours(int hours, int lifetime)
    {
        var sb = new StringBuilder();
        sb.Append($"{hours} {AppResources.OfLowercase} {lifetime}");
        // A zero or negative lifetime skips the ratio, since dividing by zero as a float would
        // give infinity.
        if (lifetime > 0)
        {
            // A fresh NumberFormatInfo uses culture-independent symbols, and pattern 1 places "%"
            // directly after the number; hours beyond the lifetime yield values above 100%.
            sb.Append($" ({((float)hours / lifetime).ToString("P2", new NumberFormatInfo() { PercentPositivePattern = 1, PercentNegativePattern = 1 })})");
        }
        return sb.ToString();
    }
}
