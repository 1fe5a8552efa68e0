namespace LordaLin.Imms.Actions;

/// <summary>
/// Possible commited chnage types that do not matter to most (local) service after success but might need be
/// emphazised when the action is awaited by the user.
/// </summary>
public enum UpdateActionType
{
    /// <summary>
    /// Explicit numbers keep each member's value fixed if members are reordered.
    /// </summary>
    Create = 0,
    Delete = 1,
    Edit = 2,
}
