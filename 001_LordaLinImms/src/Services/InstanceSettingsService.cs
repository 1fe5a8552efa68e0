/*
 * Finds the preload server address for a given server by fetching all instance settings through a
 * new client and reading PreloadServerUrl from the first one.
 */
namespace LordaLin.Imms.Services;

public interface IInstanceSettingsService
{
    Task<Uri?> GetPreloadServerUri(Uri? serverUri, CancellationToken ct = default);
}

public sealed class InstanceSettingsService(IImmsClientFactory clientFactory) : IInstanceSettingsService
{
    private readonly IImmsClientFactory clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
    
    public async Task<Uri?> GetPreloadServerUri(Uri? serverUri, CancellationToken ct = default)
    {
        var result = await clientFactory.NewImmsClient(serverUri)
            .InstanceSetting
            .AllEntities(ct);
        ct.ThrowIfCancellationRequested();
        
        // A missing response, an empty list, a blank value or a URL that is not well-formed and
        // absolute all yield null.
        var content = result?.Content?.Data?.FirstOrDefault()?.PreloadServerUrl;
        if (string.IsNullOrWhiteSpace(content) || !Uri.IsWellFormedUriString(content, UriKind.Absolute))
            return null;
        
        // The dev override only applies once a valid URL was found.
        return BranchBehaviors.IsUsingDevPreloadServer
            ? AppConstants.DevPreloadServerUri
            : new Uri(content);
    }
}
