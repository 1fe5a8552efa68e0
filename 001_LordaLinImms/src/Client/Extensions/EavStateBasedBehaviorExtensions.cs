namespace LordaLin.Imms.Client.Extensions;

/// <summary>
/// Generic extensions for BehaviorInfo
/// </summary>
public static class EavStateBasedBehaviorExtensions
{
    /// <summary>
    /// Applies additional editability constraints to a given behavior based on Edit Permissions. This is used to
    /// handle edits in contexts like WorkForms where even with EavStateBasedBehaviorResolver flexibility, we
    /// cannot allow edits due to insufficient Edit Permission. The behavioral options are simple: any behavior
    /// becomes ReadOnly or Hidden. Hidden stays Hidden.
    /// </summary>
    /// <param name="behavior">Behavior to modify</param>
    /// <param name="isEditable">True if the field is editable when size/current state/edit permission allows. False means additional constraints disallow edit regardless of size/current state.</param>
    public static FieldBehavior ModifyBehavior(this FieldBehavior behavior, bool isEditable = true)
    {
        // An editable field keeps its resolved behavior; otherwise anything visible drops to
        // ReadOnly, for example Required becomes ReadOnly.
        if (isEditable)
        {
            return behavior;
        }

        return behavior switch
        {
            FieldBehavior.Hidden => FieldBehavior.Hidden,
            _ => FieldBehavior.ReadOnly
        };
    }
}
