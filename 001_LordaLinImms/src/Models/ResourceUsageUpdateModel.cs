/*
 * Holds the editable state of one material or miscellaneous resource usage as a ReactiveUI object
 * for an edit form, either blank for a new entry or copied from a ResourceUsageModel. Choosing an
 * asset model through SetAssetModel fills in the per-item price, per-SKU amount, name, unit and
 * currency, and cost is then derived as amount times price divided by per-SKU amount.
 * StartChangeMonitoring must be called after construction: it registers the tracked properties,
 * wires the subscriptions that recompute cost, display names and button visibility, and flips
 * RefreshUiToggle on each reported change, and Dispose undoes all of it. ValidateModelAsync fills
 * the per-field errors and the error list, and Update takes the persisted id from an
 * ImmsEntityUpdate by matching Uuid.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ObservableExtensions = System.ObservableExtensions;
using DisposableMixins = System.Reactive.Disposables.DisposableMixins;
using EnumExtensions = LordaLin.Imms.Utilities.EnumExtensions;

namespace LordaLin.Imms.Models;

public partial class ResourceUsageUpdateModel : ReactiveObject, ISanitizable, IDisposable
{
    /// <summary>
    /// Kind of parent record the usage belongs to; GetRelatedCaseIdAsync maps each kind to a case
    /// id.
    /// </summary>
    public enum RelatedObject
    {
        Case,
        WorkTicket,
        PmTask,
        DeviceTask,
    }

    /// <summary>
    /// Owns the tracking registrations and subscriptions made in StartChangeMonitoring; disposing
    /// it also runs the reset action registered at the end of that method.
    /// </summary>
    private readonly CompositeDisposable disposables = [];
    private readonly ChangeMonitor changeMonitor = new();
    /// <summary>
    /// Average price of the selected asset model, or 0 when there is none; used by GetCostAmount
    /// and to decide whether the cost is read-only.
    /// </summary>
    private decimal perItemAmount;
    private decimal perSkuAmount = decimal.One;
    private bool hasNewErrors;
    /// <summary>
    /// Keeps StartChangeMonitoring from subscribing twice; the disposal action clears it again.
    /// </summary>
    private bool isChangeMonitoring;

    /// <remarks>We need the getter to reset it so that it can be used by the view.</remarks>
    public bool HasNewErrors
    {
        get
        {
            // Reading clears the flag, so an error raised by ValidateModelAsync is reported to
            // only one read, and later reads return false.
            var temp = hasNewErrors;
            hasNewErrors = false;
            return temp;
        }
        set => hasNewErrors = value;
    }

    // This notifies us to refresh the UI.  The UI needs to bind to this property.
    [Reactive]
    private bool refreshUiToggle;

    /// <summary>
    /// Delegates to the change monitor, whose watched properties are registered in
    /// StartChangeMonitoring.
    /// </summary>
    public bool IsModified => changeMonitor.HasChanges;
    /// <summary>
    /// Update can set or clear the id, which moves the usage between new and existing.
    /// </summary>
    public bool IsCreate => ResourceUsageId is null;
    public RelatedObject? Related { get; set; }
    public long RelatedObjectId { get; set; }
    /// <summary>
    /// Falls back to 0 when no max length is defined for Description.
    /// </summary>
    public static int DescriptionMaxLength => DataConstraints.GetMaxLength<ResourceUsage>(it => it.Description) ?? 0;
    public long? ResourceUsageId { get; private set; }
    public long? ResourceUsageSyncId { get; private set; }
    /// <summary>
    /// Update uses this to find the usage in an ImmsEntityUpdate; a new usage gets a fresh GUID
    /// string.
    /// </summary>
    public string Uuid { get; }
    public bool Disabled { get; set; }
    public bool IsNameCleared { get; set; }
    public ImmsEntityUpdate? RelatedUpdate { get; private set; }
    /// <summary>
    /// Only the constructor that copies an existing model sets this to true.
    /// </summary>
    public bool CanBeDeleted { get; }

    /// <summary>
    /// Each [Reactive] field gets a generated notifying property in Pascal case, which WhenAnyValue
    /// and the change monitor observe.
    /// </summary>
    [Reactive] private ResourceUsageModelType type;
    /// <summary>
    /// SafeHtml marks Name and Description for the processor that Sanitize runs.
    /// </summary>
    [Reactive] [property: SafeHtml] private string name;
    [Reactive] private AssetModel assetModel;
    [Reactive] [property: SafeHtml] private string description;
    [Reactive] private MeasureUnit? uom;
    [Reactive] private decimal? resourceAmount;
    [Reactive] private decimal? costAmount;
    [Reactive] private bool isCostAmountReadOnly;
    [Reactive] private InternationalCurrency? costCurrency;
    [Reactive] private bool isResourceAmountInteger;
    [Reactive] private IEnumerable<string> errorMessages = [];
    [Reactive] private string uomName;
    [Reactive] private string currencyName;
    [Reactive] private bool shouldShowSearchButton;
    [Reactive] private bool shouldShowKeyboardButton;
    [Reactive] private bool shouldShowDeleteButton;
    [Reactive] private bool shouldShowCustomEntryField;
    [Reactive] private bool shouldShowMaterialEntryLabel;
    /// <summary>
    /// Per-field error texts filled from validation and cleared by ResetErrors.
    /// </summary>
    [Reactive] private string? nameError;
    [Reactive] private string? resourceAmountError;
    [Reactive] private string? uomError;
    [Reactive] private string? costAmountError;
    [Reactive] private string? currencyError;

    public ResourceUsageUpdateModel(ResourceUsageModel? model = null)
    {
        // This is a new Resource Usage, NOT an existing one.
        if (model is null)
        {
            // Type keeps its default value and AssetModel stays null on this path.
            this.Uuid = Guid.NewGuid().ToString();
            this.IsCostAmountReadOnly = false;
            this.Name = string.Empty;
            this.ResourceAmount = 0;
            this.CostAmount = 0;
            this.Uom = MeasureUnit.Each;
            this.CostCurrency = InternationalCurrency.Usd;
            this.UpdateIsResourceAmountInteger();
            // isModelNullCall keeps a material usage without an asset model out of the
            // custom-entry layout, so it shows the search and keyboard buttons and neither the
            // label nor the custom field.
            UpdateButtonsVisibility(shouldShowSearchButton: true, shouldShowKeyboardButton: true,
                shouldShowDeleteButton: false, isModelNullCall: true);

            return;
        }


        this.Type = model.Type;
        this.ResourceUsageId = model.ResourceUsageId;
        this.ResourceUsageSyncId = model.ResourceUsageSyncId;
        this.Uuid = model.Uuid;
        this.Disabled = model.Disabled;
        this.Name = model.Name;
        // updateUomAndCostCurrency is false so that the saved unit and currency set next are kept;
        // the cost this call computes is replaced by the saved CostAmount below.
        SetAssetModel(model.AssetModel, updateUomAndCostCurrency: false);
        SetUnitOfMeasurement(model.Uom);
        SetCostCurrency(model.CostCurrency);
        // The amount is assigned after the unit, so the rounding run by SetUnitOfMeasurement saw
        // the old value; the call at the end of the constructor applies it to this amount.
        this.ResourceAmount = model.ResourceAmount;
        this.CostAmount = model.CostAmount;
        // Cost is locked only when an asset model supplies a positive average price; the
        // AssetModel subscription keeps this in step later.
        this.IsCostAmountReadOnly = model.AssetModel is not null && this.perItemAmount > 0;
        this.Description = model.Description;
        this.RelatedUpdate = model.RelatedUpdate;
        this.Related = model.Related;
        this.RelatedObjectId = model.RelatedObjectId;
        this.CanBeDeleted = true;
        this.UpdateIsResourceAmountInteger();
        UpdateButtonsVisibility(shouldShowSearchButton: true, shouldShowKeyboardButton: true, shouldShowDeleteButton: true);
    }

    public void Dispose()
    {
        this.disposables.Dispose();
    }

    public void StartChangeMonitoring()
    {
        if (this.isChangeMonitoring) return;

        // Name and Description treat null and empty as equal, and AssetModel is compared by id.
        this.changeMonitor.BeginTransaction(true);
        this.changeMonitor.TrackProperty(this, m => m.Name, EqualityComparers.StringNullEqualsEmpty).DisposeWith(this.disposables);
        this.changeMonitor.TrackProperty(this, m => m.AssetModel, EqualityComparers.IdComparer).DisposeWith(this.disposables);
        this.changeMonitor.TrackProperty(this, m => m.Uom).DisposeWith(this.disposables);
        this.changeMonitor.TrackProperty(this, m => m.ResourceAmount).DisposeWith(this.disposables);
        this.changeMonitor.TrackProperty(this, m => m.CostAmount).DisposeWith(this.disposables);
        this.changeMonitor.TrackProperty(this, m => m.CostCurrency).DisposeWith(this.disposables);
        this.changeMonitor.TrackProperty(this, m => m.Description, EqualityComparers.StringNullEqualsEmpty).DisposeWith(this.disposables);
        this.changeMonitor.EndTransaction(true);

        // One flip so the view picks up the state at the moment monitoring starts.
        SetNeedsUiRefresh();

        // Skip(1) drops the current value WhenAnyValue emits on subscribing, so only later edits
        // of Name reach UpdateFromName.
        this.WhenAnyValue(m => m.Name)
            .Skip(1)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateFromName)
            .DisposeWith(this.disposables);

        // Cost follows the quantity only while an asset model supplies the price: price 12,
        // per-SKU amount 4 and amount 10 give 12 × 10 / 4 = 30.
        this.WhenAnyValue(m => m.ResourceAmount)
            .Skip(1)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                if (this.AssetModel is not null)
                {
                    this.CostAmount = GetCostAmount();
                }
            })
            .DisposeWith(this.disposables);

        // Without Skip this also runs once immediately for the current asset model.
        this.WhenAnyValue(m => m.AssetModel)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe((AssetModel? assetModel) =>
            {
                this.IsCostAmountReadOnly = assetModel is not null && this.perItemAmount > 0;
            })
            .DisposeWith(this.disposables);

        this.WhenAnyValue(m => m.CostCurrency)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe((InternationalCurrency? costCurrency) =>
            {
                this.CurrencyName = costCurrency?.GetEnumMemberAttributeValue();
            })
            .DisposeWith(this.disposables);

        this.WhenAnyValue(m => m.Uom)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe((MeasureUnit? measureUnit) =>
            {
                // A null unit shows the NotSet text, whereas a null currency gives a null name.
                this.UomName = measureUnit?.GetEnumMemberAttributeValue() ?? AppResources.NotSet;
            })
            .DisposeWith(this.disposables);

        // Only the miscellaneous type forces this layout; other type values are filtered out and
        // leave the buttons as they are.
        this.WhenAnyValue(m => m.Type)
            .Where(type => type == ResourceUsageModelType.MiscellaneousUsage)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                this.ShouldShowCustomEntryField = true;
                this.ShouldShowMaterialEntryLabel = false;
                this.ShouldShowSearchButton = false;
                this.ShouldShowKeyboardButton = false;
                this.ShouldShowDeleteButton = true;
            })
            .DisposeWith(this.disposables);

        this.changeMonitor.OnChange += this.SetNeedsUiRefresh;
        this.isChangeMonitoring = true;

        // Registered last so that disposing unhooks the handler, resets the monitor and clears the
        // monitoring flag.
        Disposable.Create(() =>
        {
            this.changeMonitor.OnChange -= this.SetNeedsUiRefresh;
            this.changeMonitor.Reset();
            this.isChangeMonitoring = false;
        }).DisposeWith(this.disposables);
    }

    /// <summary>
    /// A case id is returned without a query; for the other three kinds the parent row is looked up
    /// by RelatedObjectId and its Sr id is returned, or the default value when no row matches. A
    /// null or unknown Related throws ArgumentOutOfRangeException.
    /// </summary>
    public async Task<long?> GetRelatedCaseIdAsync(DbContext dc, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);

        return this.Related switch
        {
            RelatedObject.Case => this.RelatedObjectId,
            RelatedObject.WorkTicket => await dc.Set<WT>()
                .Include(it => it.Sr)
                .Where(it => it.Id == this.RelatedObjectId)
                .Select(it => it.Sr!.Id)
                .FirstOrDefaultAsync(ct),
            RelatedObject.DeviceTask => await dc.Set<DeviceTask>()
                .Include(it => it.Sr)
                .Where(it => it.Id == this.RelatedObjectId)
                .Select(it => it.Sr!.Id)
                .FirstOrDefaultAsync(ct),
            RelatedObject.PmTask => await dc.Set<PMTask>()
                .Include(it => it.Sr)
                .Where(it => it.Id == this.RelatedObjectId)
                .Select(it => it.Sr!.Id)
                .FirstOrDefaultAsync(ct),
            _ => throw new ArgumentOutOfRangeException(nameof(this.Related)),
        };
    }

    public void Update(ImmsEntityUpdate update)
    {
        // The matching list is searched by Uuid; no match sets the id to null, so IsCreate becomes
        // true. Any other type throws before anything changes.
        var id = this.Type switch
        {
            ResourceUsageModelType.MaterialUsage => update.MaterialUsages
                .FirstOrDefault(it => it.Uuid == this.Uuid)?.Id,
            ResourceUsageModelType.MiscellaneousUsage => update.MiscellaneousUsages
                .FirstOrDefault(it => it.Uuid == this.Uuid)?.Id,
            _ => throw new ArgumentOutOfRangeException(nameof(this.Type))
        };

        this.ResourceUsageId = id;
        this.RelatedUpdate = update;
    }

    public void Sanitize()
    {
        SafeHtmlPropertyProcessor.Instance.Process(this);
    }

    /// <summary>
    /// A miscellaneous usage, or a material usage with no asset model outside the new-entry
    /// constructor, always gets the custom field without keyboard, and search only for material.
    /// Otherwise the flags apply as given: all three true shows the material label, with search
    /// hidden while new; search and delete without keyboard shows the custom field; anything else
    /// shows neither.
    /// </summary>
    private void UpdateButtonsVisibility(bool shouldShowSearchButton,
        bool shouldShowKeyboardButton, bool shouldShowDeleteButton, bool isModelNullCall = false)
    {
        if (this.Type == ResourceUsageModelType.MiscellaneousUsage ||
            (this.Type == ResourceUsageModelType.MaterialUsage &&
             this.AssetModel is null && !isModelNullCall))
        {
            this.ShouldShowCustomEntryField = true;
            this.ShouldShowMaterialEntryLabel = false;
            this.ShouldShowDeleteButton = shouldShowDeleteButton;
            this.ShouldShowSearchButton = shouldShowSearchButton && this.Type != ResourceUsageModelType.MiscellaneousUsage;
            this.ShouldShowKeyboardButton = false;

            return;
        }

        this.ShouldShowSearchButton = shouldShowSearchButton;
        this.ShouldShowKeyboardButton = shouldShowKeyboardButton;
        this.ShouldShowDeleteButton = shouldShowDeleteButton;

        if (shouldShowSearchButton && shouldShowKeyboardButton && shouldShowDeleteButton)
        {
            this.ShouldShowMaterialEntryLabel = true;
            this.ShouldShowCustomEntryField = false;

            if (this.IsCreate) this.ShouldShowSearchButton = false;
        }
        else if (shouldShowSearchButton && shouldShowDeleteButton)
        {
            this.ShouldShowMaterialEntryLabel = false;
            this.ShouldShowCustomEntryField = true;
        }
        else
        {
            this.ShouldShowCustomEntryField = false;
            this.ShouldShowMaterialEntryLabel = false;
        }
    }

    private void UpdateFromName(string? name)
    {
        // Returns early when the incoming name, Name and the asset model's name all match, as
        // happens after SetAssetModel copies the asset name.
        if (!string.IsNullOrWhiteSpace(this.Name) &&
            !string.IsNullOrWhiteSpace(name) &&
            this.Name.SequenceEqual(name) &&
            this.AssetModel is not null &&
            !string.IsNullOrWhiteSpace(this.AssetModel.Name) &&
            name.SequenceEqual(this.AssetModel.Name)) return;

        // A blank name shows search and keyboard; a non-blank name shows search and delete.
        var isModelNullCall = string.IsNullOrWhiteSpace(name);
        UpdateButtonsVisibility(shouldShowSearchButton: true, shouldShowKeyboardButton: isModelNullCall,
            shouldShowDeleteButton: !isModelNullCall);

        if (this.AssetModel is null) return;
        // The typed name no longer matches the asset, so it is dropped; updateCost false keeps
        // CostAmount, while unit and currency reset to Each and Usd.
        SetAssetModel(null, updateCost: false);
    }

    public void SetAssetModel(AssetModel? assetModel, bool updateUomAndCostCurrency = true, bool updateCost = true)
    {
        // Choosing the asset model already selected, by id, changes nothing.
        if (assetModel is not null && this.AssetModel is not null && assetModel.Id == this.AssetModel.Id) return;

        this.perItemAmount = assetModel?.AvgPrice?.Amount ?? 0;
        this.perSkuAmount = assetModel?.PerSKUAmount ?? 1;

        // A zero or negative per-SKU amount would divide by zero or flip the cost's sign in
        // GetCostAmount, so it falls back to 1.
        if (this.perSkuAmount <= 0) this.perSkuAmount = 1;

        this.AssetModel = assetModel;
        // Runs after AssetModel is set because the asset's SKU measure category takes precedence
        // over the unit's.
        this.UpdateIsResourceAmountInteger();

        if (updateCost)
        {
            this.CostAmount = assetModel is null ? 0 : GetCostAmount();
        }

        if (assetModel is not null && !string.IsNullOrWhiteSpace(assetModel.Name))
        {
            // The Name subscription then finds all three names equal and returns early, so the
            // asset model stays selected.
            this.Name = assetModel.Name;
            UpdateButtonsVisibility(shouldShowSearchButton: true, shouldShowKeyboardButton: true, shouldShowDeleteButton: true);
        }

        if (!updateUomAndCostCurrency) return;

        // Falls back to Each and Usd when there is no asset model or it gives no unit or price.
        this.SetUnitOfMeasurement(assetModel?.PerSKUUnits ?? MeasureUnit.Each);
        this.SetCostCurrency(assetModel?.AvgPrice?.Currency ?? InternationalCurrency.Usd);
    }

    /// <summary>
    /// Rechecking the integer rule may round the current amount.
    /// </summary>
    public void SetUnitOfMeasurement(MeasureUnit? measureUnit)
    {
        this.Uom = measureUnit;
        UpdateIsResourceAmountInteger();
    }

    public void SetCostCurrency(InternationalCurrency? costCurrency)
    {
        this.CostCurrency = costCurrency;
    }

    public void ShowCustomEntryValue()
    {
        // Search and delete without keyboard switch a material usage with an asset model to the
        // custom-entry field.
        UpdateButtonsVisibility(shouldShowSearchButton: true, shouldShowKeyboardButton: false, shouldShowDeleteButton: true);
    }

    public void ClearMaterialName()
    {
        // Clearing a name lets the Name subscription call UpdateFromName; a name that is already
        // blank would not change, so it is called directly. IsNameCleared is never reset here.
        if (!string.IsNullOrWhiteSpace(this.Name)) this.Name = null;
        else UpdateFromName(null);
        this.ResourceAmount = null;
        this.CostAmount = null;
        this.IsNameCleared = true;
    }

    /// <summary>
    /// Any type other than MaterialUsage gets the miscellaneous title, while TypeName gives an
    /// empty string for unknown types.
    /// </summary>
    public string GetFormTitle => Type switch
    {
        ResourceUsageModelType.MaterialUsage => AppResources.MaterialUsage,
        _ => AppResources.MiscellaneousExpenses
    };

    public string TypeName => Type switch
    {
        ResourceUsageModelType.MaterialUsage => AppResources.Material,
        ResourceUsageModelType.MiscellaneousUsage => AppResources.Expense,
        _ => string.Empty
    };

    public void ResetErrors()
    {
        this.NameError = null;
        this.ResourceAmountError = null;
        this.UomError = null;
        this.CostAmountError = null;
        this.CurrencyError = null;
        // Does not flip the refresh toggle; the view sees these only through the per-field
        // property notifications.
        this.ErrorMessages = [];
    }

    public async Task<IEnumerable<string>> ValidateModelAsync(CancellationToken ct = default)
    {
        // A new validator is created on each call and its result is passed to SetErrors with this
        // model.
        var validationResult = await new ResourceUsageUpdateModelValidator().ValidateAsync(this, ct);

        validationResult.SetErrors(this);
        this.ErrorMessages = validationResult.IsValid ? [] : validationResult.GetValidationErrors();
        // Materialized once so the count check and the return use the same list.
        var errors = this.ErrorMessages.ToArray();

        // Passing true makes the view's next HasNewErrors read return true once.
        if (errors.Length is > 0) SetNeedsUiRefresh(hasErrors: true);

        return errors;
    }

    private decimal GetCostAmount()
    {
        // A null ResourceAmount makes the product null, giving 0; price 2.50, amount 3 and per-SKU
        // amount 1 give 7.50.
        var result = (this.perItemAmount * this.ResourceAmount) ?? 0;
        // perSkuAmount is kept above zero by SetAssetModel and starts at decimal.One, so this
        // division cannot be by zero.
        return result / this.perSkuAmount;
    }

    private bool GetIsResourceAmountInteger()
    {
        // An asset's SKU category wins over the unit's; no category at all allows fractions.
        var skuUnits = this.AssetModel?.SkuMeasureCategory ?? this.Uom?.MeasureCategory();
        if (skuUnits is null) return false;

        return skuUnits
            switch
            {
                MeasureCategory.Mass => true,
                MeasureCategory.Length => true,
                MeasureCategory.Count => true,
                _ => false
            };
    }

    private void UpdateIsResourceAmountInteger()
    {
        this.IsResourceAmountInteger = GetIsResourceAmountInteger();
        // Whole quantities are rounded away from zero: 2.5 becomes 3 and -2.5 becomes -3.
        if (this.IsResourceAmountInteger && this.ResourceAmount is not null)
            this.ResourceAmount = decimal.Round(this.ResourceAmount.Value, MidpointRounding.AwayFromZero);
    }

    private void SetNeedsUiRefresh()
    {
        // Parameterless form used as the change monitor's OnChange handler, reporting no errors.
        SetNeedsUiRefresh(false);
    }

    private void SetNeedsUiRefresh(bool hasErrors)
    {
        this.HasNewErrors = hasErrors;
        // Inverting the value makes every call change the property and raise a notification, even
        // if nothing else changed.
        this.RefreshUiToggle = !this.RefreshUiToggle;
    }
}
