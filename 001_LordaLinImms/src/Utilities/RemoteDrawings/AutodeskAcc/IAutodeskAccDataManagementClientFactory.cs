namespace LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc;

/// <summary>
/// Makes a new client for each token so authorization is not shared between calls.
/// </summary>
public interface IAutodeskAccDataManagementClientFactory
{
    /// <summary>
    /// Creates a Data Management client scoped to the given access token. Each
    /// invocation owns its own HttpClient, so per-call authorization does not
    /// mutate shared transport state.
    /// </summary>
    IAutodeskAccDataManagementClient Create(string accessToken);
}
