namespace LordaLin.Imms.Actions;

/// <summary>
/// Defines how an unit of work is committed.
/// </summary>
public enum UpdateActionKind
{
    /// <summary>
    /// Local work is committed only on the device, while server work goes through the upload queue.
    /// </summary>
    Local = 0,
    Server = 1,
}
