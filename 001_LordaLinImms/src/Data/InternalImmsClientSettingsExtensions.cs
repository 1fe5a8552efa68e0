using LordaLin.Imms.Client;
using LordaLin.Imms.Services;
using System.Net.Http;

namespace LordaLin.Imms.Data;

/// <summary>
/// Provides extension methods for <see cref="ImmsClientSettings"/> to configure HTTP clients for internal user session management.
/// </summary>
public static class InternalImmsClientSettingsExtensions
{
    /// <summary>
    /// Configures the HTTP client to use internal user session handling with automatic session refresh for 401 responses.
    /// This extension method sets up the complete HTTP pipeline required for automatic user session management,
    /// including credential retrieval and fresh ImmsClient instantiation for session refresh operations.
    /// Note: You must set ClientFactory after calling this method for internal session management to work properly.
    /// </summary>
    /// <param name="settings">The ImmsClientSettings instance to configure.</param>
    /// <param name="internalSecureStorageService">Service for retrieving stored login parameters for internal session refresh.</param>
    /// <returns>The same ImmsClientSettings instance with internal session management configured.</returns>
    public static ImmsClientSettings WithInternal(
        this ImmsClientSettings settings,
        IInternalSecureStorageService internalSecureStorageService)
    {
        // The existing pipeline is captured so it still runs, inside InternalHandler, which
        // becomes the outermost handler.
        var pipeline = settings.HttpPipeline;
        settings.HttpPipeline = (HttpMessageHandler next) => new InternalHandler(
            pipeline?.Invoke(next) ?? next,
            internalSecureStorageService,
            () => settings.ClientFactory.NewImmsClient(settings.BaseUri));

        return settings;
    }
}
