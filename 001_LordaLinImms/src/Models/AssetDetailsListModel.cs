/*
 * Holds the reactive state behind an asset details view: the asset snapshot, flags that gate
 * updating, confirming and resetting confirmation, trackability, custom fields and the asset's
 * machine transitions.
 */
using LordaLin.Imms.Data.Entities;
using DynamicData;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public sealed partial class AssetDetailsListModel : ReactiveObject
{
    [Reactive] private AssetDetailsModel assetDetailsModel;
    
    [Reactive] private bool canUpdate;

    [Reactive] private bool isTrackableAsset;

    [Reactive] private bool canResetAssetConfirmation;

    [Reactive] private bool canConfirmAsset;

    [Reactive] private EntityCustomFieldsModel customFieldsModel;
    
    // asset machine transitions
    public readonly SourceList<AssetMachineTransition> TransitionsSource = new();
    /// <summary>
    /// A read-only view of TransitionsSource, so changes pushed into the source list reach
    /// subscribers here.
    /// </summary>
    public IObservableList<AssetMachineTransition> Transitions => TransitionsSource;
}
