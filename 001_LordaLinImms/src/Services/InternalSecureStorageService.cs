/*
 * Stores a username, password and provider per environment sid in MAUI secure storage, together
 * with the time of writing as Unix milliseconds, and returns them only while that time is no more
 * than six days old. SetLoginParameterAsync writes all four entries. GetLoginParameterAsync first
 * asks ShouldReturnLoginParameters whether the stored time is present, parsable and recent enough.
 * If it is not, it deletes all four entries and returns null instead of stale credentials. Every
 * key passes through Key, so a blank sid falls back to unscoped key names.
 */
using Microsoft.Maui.Storage;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Services
{
    /// <summary>
    ///     Provides environment-scoped secure storage operations for user login parameters.
    /// </summary>
    public sealed class InternalSecureStorageService : IInternalSecureStorageService
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="InternalSecureStorageService" /> class.
        /// </summary>
        /// <param name="secureStorage">Underlying MAUI secure storage implementation.</param>
        /// <param name="timeProvider">Optional time provider used for stored credential expiry calculations.</param>
        public InternalSecureStorageService(ISecureStorage secureStorage, TimeProvider? timeProvider = null)
        {
            this.secureStorage = secureStorage ?? throw new ArgumentNullException(nameof(secureStorage));
            // When no provider is given, the system clock is used; passing a TimeProvider lets the
            // expiry check run against a controlled clock.
            this.timeProvider = timeProvider ?? TimeProvider.System;
            // Expiry window used by ShouldReturnLoginParameters; a value stored at time T is still
            // returned at exactly T plus six days but not one millisecond later.
            defaultStorageTime = TimeSpan.FromDays(6);
        }

        /// <inheritdoc />
        public async Task SetLoginParameterAsync(string sid, LoginParameters loginParameters, CancellationToken ct = default)
        {
            await secureStorage.SetAsync(Key(sid, UserNameKey), loginParameters.Username);
            await secureStorage.SetAsync(Key(sid, PasswordKey), loginParameters.Password);
            await secureStorage.SetAsync(Key(sid, ProviderKey), loginParameters.Provider);
            // The timestamp is saved as a decimal string of Unix milliseconds, the format
            // ShouldReturnLoginParameters parses back with long.TryParse.
            await secureStorage.SetAsync(Key(sid, DateKey), GetCurrentDateTimeString());
        }

        /// <inheritdoc />
        public async Task<LoginParameters?> GetLoginParameterAsync(string sid, CancellationToken ct = default)
        {
            if (!await ShouldReturnLoginParameters(sid))
            {
                // Clearing every entry here also removes any partial or corrupt set, so the next
                // call returns null without reading the credentials again.
                RemoveStorageKeys(sid);
                return null;
            }

            var username = await secureStorage.GetAsync(Key(sid, UserNameKey));
            var password = await secureStorage.GetAsync(Key(sid, PasswordKey));
            var provider = await secureStorage.GetAsync(Key(sid, ProviderKey));

            return new LoginParameters
            {
                Username = username,
                Password = password,
                Provider = provider
            };
        }

        private async Task<bool> ShouldReturnLoginParameters(string sid)
        {
            var dateTimeString = await secureStorage.GetAsync(Key(sid, DateKey));
            if (string.IsNullOrWhiteSpace(dateTimeString))
            {
                return false;
            }

            // A timestamp that is not a plain integer is treated like a missing one, and the
            // caller then wipes the stored values.
            if (!long.TryParse(dateTimeString, out var unixMilliseconds))
            {
                return false;
            }

            var dateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(unixMilliseconds);
            var currentDateTimeOffset = timeProvider.GetUtcNow();

            // The comparison is inclusive. A stored time later than the current clock gives a
            // negative difference and therefore still passes.
            return currentDateTimeOffset - dateTimeOffset <= defaultStorageTime;
        }

        private void RemoveStorageKeys(string sid)
        {
            secureStorage.Remove(Key(sid, UserNameKey));
            secureStorage.Remove(Key(sid, PasswordKey));
            secureStorage.Remove(Key(sid, ProviderKey));
            secureStorage.Remove(Key(sid, DateKey));
        }

        private string GetCurrentDateTimeString()
        {
            var currentDateTimeOffset = timeProvider.GetUtcNow().ToUnixTimeMilliseconds();
            return currentDateTimeOffset.ToString();
        }

        /// <summary>
        /// For sid "a" and key "dateKey" this yields "a:dateKey". A null or whitespace sid yields
        /// just "dateKey".
        /// </summary>
        private static string Key(string sid, string key)
            => string.IsNullOrWhiteSpace(sid) ? key : sid + ":" + key;

        /// <summary>
        /// These suffixes name the stored entries; changing one leaves existing values under the
        /// old name unreachable.
        /// </summary>
        private const string UserNameKey = "userNameKey";
        private const string PasswordKey = "passwordKey";
        private const string ProviderKey = "providerKey";
        private const string DateKey = "dateKey";

        private readonly ISecureStorage secureStorage;
        private readonly TimeSpan defaultStorageTime;
        private readonly TimeProvider timeProvider;
    }
}
