namespace LordaLin.Imms.Utilities;

/// <summary>
/// Documents a toggled code change on the <see cref="BranchBehaviors"/> member that controls it:
/// the toggle's name and the date by which it is to be settled.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method, AllowMultiple = true)]
public sealed class BranchBehaviorToggleAttribute(string name, string endDate) : Attribute
{
    public string Name { get; } = name;

    public string EndDate { get; } = endDate;
}
