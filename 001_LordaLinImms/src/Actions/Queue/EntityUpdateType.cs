namespace LordaLin.Imms.Actions.Queue;

/// <summary>
/// Defines how the update is applied by the server.
/// </summary>
public enum EntityUpdateType
{
    /// <summary>
    /// Explicit numbers keep each member's value fixed if members are reordered.
    /// </summary>
    Add = 0,
    Update = 1,
    Remove = 2,
}
