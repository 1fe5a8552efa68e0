namespace LordaLin.Imms.Utilities;

/// <summary>
/// Accessibility identifiers of screens opened for one entity, so UI tests can find each page.
/// </summary>
public static class AccessibilityIdentifierExtensions
{
    public static string GetTaskAccessibilityIdentifier(this long taskId) => $"Task_{taskId}";

    public static string GetStateUpdateAccessibilityIdentifier(this long stateUpdateId) => $"StateUpdate_{stateUpdateId}";

    public static string GetCaseAccessibilityIdentifier(this long caseId) => $"Case_{caseId}";
}
