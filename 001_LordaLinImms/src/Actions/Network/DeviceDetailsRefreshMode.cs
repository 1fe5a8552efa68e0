namespace LordaLin.Imms.Actions.Network;

/// <summary>The different mode in which the device details refresh logic can run.</summary>
public enum DeviceDetailsRefreshMode
{
    /// <summary>A normal, automatically triggered run.</summary>
    Automatic,

    /// <summary>A user initiated run (on demand).</summary>
    Manual,
}
