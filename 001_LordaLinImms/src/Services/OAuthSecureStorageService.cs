/*
 * Reads, writes and removes five OAuth values in MAUI secure storage: access token, refresh token,
 * id token, configuration and provider name. Each value is kept under a key scoped by an
 * environment sid. The getters and savers pass straight through to ISecureStorage with the
 * composed key. RemoveAllData deletes the same five keys. The key constants are internal because
 * the bulk read and write extensions also use them as dictionary keys.
 */
using Microsoft.Maui.Storage;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Services
{
    /// <summary>
    ///     Provides environment-scoped secure storage operations for OAuth tokens and configuration.
    /// </summary>
    public class OAuthSecureStorageService : IOAuthSecureStorage
    {
        /// <summary>
        /// Each value serves as both the storage suffix and the dictionary key in the bulk
        /// extensions. Changing one orphans values already stored and changes what callers must put
        /// in the dictionary.
        /// </summary>
        internal const string RefreshTokenKey = "refresh_token";
        internal const string AccessTokenKey = "access_token";
        internal const string IdTokenKey = "id_token";
        internal const string ConfigurationKey = "configuration";
        internal const string ProviderNameKey = "provider_name";

        /// <summary>
        ///     Initializes a new instance of the <see cref="OAuthSecureStorageService" /> class.
        /// </summary>
        /// <param name="secureStorage">Underlying MAUI secure storage implementation.</param>
        /// <exception cref="ArgumentNullException"><paramref name="secureStorage" /> is <c>null</c>.</exception>
        public OAuthSecureStorageService(ISecureStorage secureStorage)
        {
            this.secureStorage = secureStorage ?? throw new ArgumentNullException(nameof(secureStorage));
        }

        /// <inheritdoc />
        public Task<string> GetAccessTokenAsync(string sid) => secureStorage.GetAsync(Key(sid, AccessTokenKey));

        /// <inheritdoc />
        public Task<string> GetRefreshTokenAsync(string sid) => secureStorage.GetAsync(Key(sid, RefreshTokenKey));

        /// <inheritdoc />
        public Task<string> GetIdTokenAsync(string sid) => secureStorage.GetAsync(Key(sid, IdTokenKey));

        /// <inheritdoc />
        public Task<string> GetConfigurationAsync(string sid) => secureStorage.GetAsync(Key(sid, ConfigurationKey));

        /// <inheritdoc />
        public Task<string> GetProviderNameAsync(string sid) => secureStorage.GetAsync(Key(sid, ProviderNameKey));

        /// <summary>
        /// Each saver writes the given value as is under its composed key; no validation happens
        /// here.
        /// </summary>
        public Task SaveAccessTokenAsync(string sid, string value)
            => secureStorage.SetAsync(Key(sid, AccessTokenKey), value);

        public Task SaveRefreshTokenAsync(string sid, string value)
            => secureStorage.SetAsync(Key(sid, RefreshTokenKey), value);

        public Task SaveIdTokenAsync(string sid, string value)
            => secureStorage.SetAsync(Key(sid, IdTokenKey), value);

        public Task SaveConfigurationAsync(string sid, string value)
            => secureStorage.SetAsync(Key(sid, ConfigurationKey), value);

        public Task SaveProviderNameAsync(string sid, string value)
            => secureStorage.SetAsync(Key(sid, ProviderNameKey), value);

        /// <inheritdoc />
        public void RemoveAllData(string sid)
        {
            // This array must list the same five constants the getters and savers use; a constant
            // left out would survive removal.
            foreach (var key in new[] { AccessTokenKey, RefreshTokenKey, IdTokenKey, ConfigurationKey, ProviderNameKey })
            {
                secureStorage.Remove(Key(sid, key));
            }
        }

        /// <summary>
        /// Same scheme as the login-parameter storage: sid "env1" with "access_token" gives
        /// "env1:access_token", and a null or whitespace sid gives the bare "access_token".
        /// </summary>
        private static string Key(string sid, string key)
            => string.IsNullOrWhiteSpace(sid) ? key : sid + ":" + key;

        private readonly ISecureStorage secureStorage;
    }
}
