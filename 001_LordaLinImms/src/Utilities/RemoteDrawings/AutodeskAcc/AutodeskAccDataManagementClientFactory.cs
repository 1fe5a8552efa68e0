
/*
 * Builds a fresh Autodesk ACC data management client bound to each supplied access token.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc;

public sealed class AutodeskAccDataManagementClientFactory : IAutodeskAccDataManagementClientFactory
{
    public IAutodeskAccDataManagementClient Create(string accessToken)
    {
        return new AutodeskAccDataManagementClient(accessToken);
    }
}
