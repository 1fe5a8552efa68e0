/*
 * Describes the asset area of a device screen: optional asset details, the machine transitions on
 * offer and whether select or remove actions apply. From these it works out whether the area and
 * its action buttons appear.
 */
using LordaLin.Imms.Data.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LordaLin.Imms.Models;

public sealed class DeviceAssetModel : BaseShouldReloadModel
{
    public AssetDetailsModel? AssetDetailsModel { get; init; }

    public required IEnumerable<DeviceMachineTransition> Transitions { get; init; }
    
    /// <summary>
    /// With null details, no transitions and both flags false, AreActionButtonsVisible and
    /// ShouldDisplay both come out false.
    /// </summary>
    public static DeviceAssetModel Default => new()
    {
        Transitions = Array.Empty<DeviceMachineTransition>()
    };

    public bool AreActionButtonsVisible => Transitions.Any()
                                            || ShouldDisplayRemoveAssetTransition
                                            || ShouldDisplaySelectAssetTransition;

    public bool ShouldDisplay => AssetDetailsModel != null || AreActionButtonsVisible;
    public bool ShouldDisplaySelectAssetTransition { get; init; }
    public bool ShouldDisplayRemoveAssetTransition { get; init; }
}
