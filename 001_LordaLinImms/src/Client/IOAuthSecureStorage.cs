/*
 * Reads and saves five string values per sid: access, refresh and id tokens, configuration, and
 * provider name.
 */
namespace LordaLin.Imms.Client;

public interface IOAuthSecureStorage
{
    Task<string?> GetAccessTokenAsync(string sid);

    Task<string?> GetRefreshTokenAsync(string sid);

    Task<string?> GetIdTokenAsync(string sid);

    Task<string?> GetConfigurationAsync(string sid);

    Task<string?> GetProviderNameAsync(string sid);

    Task SaveAccessTokenAsync(string sid, string value);

    Task SaveRefreshTokenAsync(string sid, string value);

    Task SaveIdTokenAsync(string sid, string value);

    Task SaveConfigurationAsync(string sid, string value);

    Task SaveProviderNameAsync(string sid, string value);

    /// <summary>
    /// Runs synchronously, unlike every getter and save method, and clears all five values for that
    /// sid.
    /// </summary>
    void RemoveAllData(string sid);
}
