/*
 * Holds string constants for remote drawings: the three connector names and the property keys of a
 * provider configuration.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings;

public static class RemoteDrawingConnectorNames
{
    public const string Http = "http";
    public const string AutodeskAcc = "autodesk-acc";
    public const string SharePoint = "sharepoint";
}

/// <summary>
/// Keys are prefixed with remote: or oauth:. Changing a string here stops lookups that use the old
/// key.
/// </summary>
public static class RemoteDrawingProviderPropertyNames
{
    public const string Connector = "remote:connector";
    public const string Authority = "oauth:authority";
    public const string ClientId = "oauth:clientId";
    public const string Scope = "oauth:scope";
    public const string RedirectUri = "oauth:redirectUri";
    public const string AllowedHosts = "oauth:allowedHosts";
}
