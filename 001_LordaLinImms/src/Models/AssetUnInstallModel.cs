using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Text;
using ReactiveUI.SourceGenerators;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

/// <summary>
/// Represents a model used for asset uninstall.
/// </summary>
public sealed partial class AssetUnInstallModel : BaseAssetModel
{
    /// <summary>
    /// Gets the <see cref="Asset"/> entity.
    /// </summary>
    public Asset Asset { get; }
    
    /// <summary>
    /// Gets a value indicating whether this instance is modified.
    /// </summary>
    public bool IsModified => ChangeMonitor.HasChanges || (CustomFieldsModel?.HasChanges ?? false);

    /// <summary>
    /// Gets or sets the location name.
    /// </summary>
    [Reactive] 
    private string locationName = AppResources.NotSelected;

    /// <summary>
    /// Gets or sets the uninstall time.
    /// </summary>
    [Reactive] 
    DateTime? unInstallTime;

    /// <summary>
    /// Gets or sets the transition name.
    /// </summary>
    [Reactive] 
    string transitionName = AppResources.NotSelected;

    /// <summary>
    /// Gets or sets the condition code name.
    /// </summary>
    [Reactive] 
    string conditionCodeName = AppResources.NotSelected;

    /// <summary>
    /// Gets the asset name.
    /// </summary>
    public string AssetName => Asset?.Name ?? AppResources.NotSelected;

    /// <summary>
    /// Gets the uninstall date string value.
    /// </summary>
    public string UnInstallDateString => UnInstallTime?.ToString("MM/dd/yy") ?? AppResources.NotSet;

    /// <summary>
    /// Gets the uninstall time string value.
    /// </summary>
    public string UnInstallTimeString => UnInstallTime?.ToString("hh:mm tt") ?? string.Empty;
    
    /// <summary>
    /// Gets the location entity.
    /// </summary>
    public Location? Location { get; private set; }
    
    /// <summary>
    /// Gets the transition entity.
    /// </summary>
    public AssetMachineTransition? Transition { get; private set; }
    
    /// <summary>
    /// Gets the condition code entity.
    /// </summary>
    public AssetConditionCode? ConditionCode { get; private set; }
    
    /// <summary>
    /// Gets or sets the error message associated with the asset.
    /// </summary>
    [Reactive]
    string? assetError;
    
    /// <summary>
    /// Gets or sets the error message associated with the location.
    /// </summary>
    [Reactive]
    string? locationError;
    
    /// <summary>
    /// Gets or sets the error message associated with the uninstall time.
    /// </summary>
    [Reactive]
    string? unInstallTimeError;
    
    /// <summary>
    /// Gets or sets the error message associated with the transition.
    /// </summary>
    [Reactive]
    string? transitionError;
    
    /// <summary>
    /// Gets or sets the error message associated with the condition code.
    /// </summary>
    [Reactive]
    string? conditionCodeError;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="AssetUnInstallModel"/> class.
    /// </summary>
    /// <param name="asset">The asset.</param>
    public AssetUnInstallModel(Asset asset)
    {
        if (asset == null) throw new ArgumentNullException(nameof(asset));

        // The uninstall time starts at the moment the model is built, so a new form already has a
        // value before the user picks one.
        Asset = asset;
        UnInstallTime = DateTime.Now;

        // The asset's current condition code is preselected; a null code shows as "not set"
        // instead of failing.
        SetConditionCode(asset.ConditionCode);
    }

    /// <summary>
    /// Starts tracking changes.
    /// </summary>
    public void StartChangeMonitoring()
    {
        // Tracking is wrapped in one transaction so the four properties register together and
        // their current values become the baseline, which is why defaults set in the constructor
        // do not count as changes.
        ChangeMonitor.BeginTransaction(true);
        ChangeMonitor.TrackProperty(this, m => m.LocationName, EqualityComparers.StringNullEqualsEmpty, true).DisposeWith(Disposables);
        // Changes within the same minute are ignored, so re-picking the same time with different
        // seconds does not mark the form modified.
        ChangeMonitor.TrackProperty(this, m => m.UnInstallTime, EqualityComparers.DateTimeExceptSecondsNullable, true).DisposeWith(Disposables);
        ChangeMonitor.TrackProperty(this, m => m.TransitionName, EqualityComparers.StringNullEqualsEmpty, true).DisposeWith(Disposables);
        ChangeMonitor.TrackProperty(this, m => m.ConditionCodeName, EqualityComparers.StringNullEqualsEmpty, true).DisposeWith(Disposables);
        ChangeMonitor.EndTransaction(true);
    }

    /// <summary>
    /// Sets the location.
    /// </summary>
    /// <param name="location">The location.</param>
    public void SetLocation(Location location)
    {
        Location = location ?? throw new ArgumentNullException(nameof(location));
        // The full path name is preferred; the plain name is used only when the path is null.
        LocationName = Location?.FullPathName ?? Location?.Name ?? AppResources.NotSet;
    }

    /// <summary>
    /// Sets the transition.
    /// </summary>
    /// <param name="transition">The transition.</param>
    public void SetTransition(AssetMachineTransition transition)
    {
        Transition = transition ?? throw new ArgumentNullException(nameof(transition));
        // The displayed status is built from the transition's target state and its own name, not
        // copied from one field.
        TransitionName = GetAssetStatus();
    }
    
    /// <summary>
    /// Sets the condition code.
    /// </summary>
    /// <param name="conditionCode">The condition code.</param>
    public void SetConditionCode(AssetConditionCode? conditionCode)
    {
        ConditionCode = conditionCode;
        ConditionCodeName = ConditionCode?.Name ?? AppResources.NotSet;
    }
    
    /// <summary>
    /// Converts this instance to an <see cref="AssetUninstallation"/> object.
    /// </summary>
    /// <returns>An <see cref="AssetUninstallation"/> representing this instance.</returns>
    public AssetUninstallation ToAssetUninstallation()
    {
        // These checks assume a condition code, location and transition were all set beforehand;
        // the throw only covers entities that exist but were never synced and so have no server
        // id.
        if (ConditionCode.SyncId == null) throw new InvalidOperationException("ConditionCode.SyncId");
        if (Location.SyncId == null) throw new InvalidOperationException("Location.SyncId");
        if (Transition.SyncId == null) throw new InvalidOperationException("Transition.SyncId");

        return new AssetUninstallation
        {
            Asset = new Asset_MDTO
            {
                Id = Asset.SyncId.GetValueOrDefault(),
                Uuid = Asset.Uuid
            },
            ConditionCode = new() { Id = ConditionCode.SyncId.Value },
            Location = new() { Id = Location.SyncId.Value },
            AssetTransition = new()
            {
                Id = Transition.SyncId.Value
            },
            Date = UnInstallTime
        };
    }
    
    /// <summary>
    /// Resets all error messages to an initial state.
    /// </summary>
    public void ResetErrorMessages()
    {
        AssetError      =
        LocationError  =
        UnInstallTimeError =
        TransitionError =
        ConditionCodeError = null;
    }
    
    /// <summary>
    /// Gets the name of the asset display.
    /// </summary>
    /// <returns>The asset status.</returns>
    private string GetAssetStatus()
    {
        StringBuilder status = new();
        // With both names present the result reads "Target (Transition)", for example "In Stock
        // (Return)"; with only one, that name alone is used.
        if (!string.IsNullOrWhiteSpace(Transition?.Target?.Name)) status.Append(Transition.Target.Name);
        if (!string.IsNullOrWhiteSpace(Transition?.Name)) status.Append(status.Length == 0 ? Transition?.Name : " (" + Transition.Name + ")");
        return status.Length <= 0 ? AppResources.NotSelected : status.ToString();
    }
}
