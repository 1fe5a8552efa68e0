/*
 * Describes a feeder as two ends, From and To. Each end has an optional device and termination,
 * their states, raw state colors and open case counts, and the terminations also carry a next
 * transition. Derived properties turn missing values into fallback text and pass raw colors
 * through ToArgbColor.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public sealed class DeviceFeederModel : BaseShouldReloadModel
{
    /// <summary>
    /// Returns a new empty instance on each access, so callers never share one default object.
    /// </summary>
    public static DeviceFeederModel Default => new();

    public Device? FromDevice { get; set; }
    public DeviceState? FromDeviceState { get; set; }
    public int FromStateColor { get; set; }
    public int FromDeviceOpenCaseCount { get; set; }
    public Device? FromTermination { get; set; }
    public bool FromTerminationIsTerminated { get; set; }
    public DeviceState? FromTerminationState { get; set; }
    public int FromTerminationStateColor { get; set; }
    public DeviceMachineTransition? FromTerminationTransition { get; set; }
    public int FromTerminationOpenCaseCount { get; set; }
    public Device? ToDevice { get; set; }
    public DeviceState? ToDeviceState { get; set; }
    public int ToStateColor { get; set; }
    public int ToDeviceOpenCaseCount { get; set; }
    public Device? ToTermination { get; set; }
    public bool ToTerminationIsTerminated { get; set; }
    public DeviceState? ToTerminationState { get; set; }
    public int ToTerminationStateColor { get; set; }
    public DeviceMachineTransition? ToTerminationTransition { get; set; }
    public int ToTerminationOpenCaseCount { get; set; }
    public bool CanCreateUpdate { get; set; }
    public string? FeederLength { get; set; }
    /// <summary>
    /// True only when neither end has a termination, whatever the devices are.
    /// </summary>
    public bool NoTerminations => FromTermination == null && ToTermination == null;
    /// <summary>
    /// A missing device shows the not-available text.
    /// </summary>
    public string FromDeviceName => FromDevice?.ResolveName ?? AppResources.NotAvailable;
    public string FromDeviceStateName => FromDeviceState?.Name ?? AppResources.NotAvailable;
    public int FromStateArgbColor => FromStateColor.ToArgbColor();
    /// <summary>
    /// A null state reads as not terminated, without consulting FromTerminationIsTerminated.
    /// </summary>
    public string FromTerminationStateName => FromTerminationState?.Name ?? AppResources.NotTerminated;
    public int FromTerminationStateArgbColor => FromTerminationStateColor.ToArgbColor();
    public string? FromTerminationNextTransitionName => FromTerminationTransition?.Name;
    /// <summary>
    /// False when no transition is set, which matches a null FromTerminationNextTransitionName.
    /// </summary>
    public bool FromTerminationHasNextTransition => FromTerminationTransition != null;
    public string ToDeviceName => ToDevice?.ResolveName ?? AppResources.NotAvailable;
    public int ToStateArgbColor => ToStateColor.ToArgbColor();
    public string ToTerminationStateName => ToTerminationState?.Name ?? AppResources.NotTerminated;
    public int ToTerminationStateArgbColor => ToTerminationStateColor.ToArgbColor();
    public string? ToTerminationNextTransitionName => ToTerminationTransition?.Name;
    public bool ToTerminationHasNextTransition => ToTerminationTransition != null;
    /// <summary>
    /// Any one of the four endpoints being set is enough; all four null hides the feeder.
    /// </summary>
    public bool ShouldDisplay => FromDevice != null || ToDevice != null || FromTermination != null || ToTermination != null;
}
