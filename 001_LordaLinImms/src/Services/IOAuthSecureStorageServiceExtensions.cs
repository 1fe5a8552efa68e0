using LordaLin.Imms.Client;

namespace LordaLin.Imms.Services
{
    /// <summary>
    ///     Extension methods for bulk OAuth secure-storage reads and writes.
    /// </summary>
    public static class IOAuthSecureStorageServiceExtensions
    {
        /// <summary>
        ///     Reads all known OAuth fields for the given SID into a dictionary.
        /// </summary>
        /// <param name="oAuthSecureStorage">Storage abstraction to read from.</param>
        /// <param name="sid">Environment identifier.</param>
        /// <returns>Dictionary containing access token, refresh token, id token, configuration, and provider name.</returns>
        /// <exception cref="ArgumentException"><paramref name="sid" /> is null, empty, or whitespace.</exception>
        public static async Task<IDictionary<string, string?>> GetAllDataAsync(this IOAuthSecureStorage oAuthSecureStorage, string sid)
        {
            // A blank sid is rejected, unlike in the storage service itself, so a bulk read never
            // touches the shared unscoped slot.
            if (string.IsNullOrWhiteSpace(sid))
            {
                throw new ArgumentException("Invalid sid");
            }

            // All five keys are always present in the result. A value is null when nothing is
            // stored under that key.
            return new Dictionary<string, string?>
            {
                { OAuthSecureStorageService.AccessTokenKey, await oAuthSecureStorage.GetAccessTokenAsync(sid) },
                { OAuthSecureStorageService.RefreshTokenKey, await oAuthSecureStorage.GetRefreshTokenAsync(sid) },
                { OAuthSecureStorageService.IdTokenKey, await oAuthSecureStorage.GetIdTokenAsync(sid) },
                { OAuthSecureStorageService.ConfigurationKey, await oAuthSecureStorage.GetConfigurationAsync(sid) },
                { OAuthSecureStorageService.ProviderNameKey, await oAuthSecureStorage.GetProviderNameAsync(sid) },
            };
        }

        /// <summary>
        ///     Writes OAuth fields when present in <paramref name="oAuthData" />.
        /// </summary>
        /// <param name="oAuthSecureStorage">Storage abstraction to write to.</param>
        /// <param name="sid">Environment identifier.</param>
        /// <param name="oAuthData">Key/value map with OAuth fields to persist.</param>
        /// <exception cref="ArgumentException"><paramref name="sid" /> is null, empty, or whitespace.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="oAuthData" /> is <c>null</c>.</exception>
        public static async Task SetAllDataAsync(this IOAuthSecureStorage oAuthSecureStorage, string sid, IDictionary<string, string> oAuthData)
        {
            // The sid is checked before the dictionary, so a blank sid is reported even when the
            // data is null.
            if (string.IsNullOrWhiteSpace(sid))
            {
                throw new ArgumentException("Invalid sid");
            }

            ArgumentNullException.ThrowIfNull(oAuthData);

            // Only keys present in the map are written, and missing keys keep their stored values.
            // A partial map therefore updates only part of the data and never deletes anything.
            if (oAuthData.TryGetValue(OAuthSecureStorageService.AccessTokenKey, out var accessToken))
            {
                await oAuthSecureStorage.SaveAccessTokenAsync(sid, accessToken);
            }

            if (oAuthData.TryGetValue(OAuthSecureStorageService.RefreshTokenKey, out var refreshToken))
            {
                await oAuthSecureStorage.SaveRefreshTokenAsync(sid, refreshToken);
            }

            if (oAuthData.TryGetValue(OAuthSecureStorageService.IdTokenKey, out var idToken))
            {
                await oAuthSecureStorage.SaveIdTokenAsync(sid, idToken);
            }

            if (oAuthData.TryGetValue(OAuthSecureStorageService.ConfigurationKey, out var configuration))
            {
                await oAuthSecureStorage.SaveConfigurationAsync(sid, configuration);
            }

            if (oAuthData.TryGetValue(OAuthSecureStorageService.ProviderNameKey, out var providerName))
            {
                await oAuthSecureStorage.SaveProviderNameAsync(sid, providerName);
            }
        }
    }
}
