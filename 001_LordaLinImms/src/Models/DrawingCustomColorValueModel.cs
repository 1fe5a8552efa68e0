namespace LordaLin.Imms.Models;

/// <summary>
/// Group id plus its color as a packed ARGB integer.
/// </summary>
public struct DrawingCustomColoringGroupModel
{
    public int GroupId { get; init; }
    public int ArgbColor { get; init; }
}

///<summary>
/// This class is used to set custom coloring values in the drawing toolbar
/// </summary>
public sealed class DrawingCustomColoringValueModel : BaseFilterStateModel
{
    public bool Indented { get; init; } = true;
    public ISet<long> DeviceIds { get; init; } = default!;
    public IDictionary<long, DrawingCustomColoringGroupModel> AllDeviceColors { get; set; } = default!;

    /// <summary>
    /// Coloring values are supplied up front, so there is never a pending calculation.
    /// </summary>
    public override bool IsDataCalculationComplete => true;
}
