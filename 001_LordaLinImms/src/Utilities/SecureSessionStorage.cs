/*
 * Stores values in the platform secure storage under keys scoped to a session, so the same key
 * name under different session ids is kept apart. Every operation builds its storage key through
 * CreateKey before delegating to ISecureStorage.
 */
using Microsoft.Maui.Storage;

namespace LordaLin.Imms.Utilities;

public sealed class SecureSessionStorage : ISecureSessionStorage
{
    private readonly ISecureStorage secureStorage;

    public SecureSessionStorage(ISecureStorage secureStorage)
    {
        this.secureStorage = secureStorage ?? throw new ArgumentNullException(nameof(secureStorage));
    }

    public Task<string?> GetAsync(Guid sessionId, string key)
    {
        return secureStorage.GetAsync(CreateKey(sessionId, key));
    }

    public Task SetAsync(Guid sessionId, string key, string? value)
    {
        return secureStorage.SetAsync(CreateKey(sessionId, key), value);
    }

    public bool Remove(Guid sessionId, string key)
    {
        return secureStorage.Remove(CreateKey(sessionId, key));
    }

    /// <summary>
    /// Throws for a null, empty or whitespace key; otherwise gives e.g. "&lt;guid&gt;:token", with
    /// the Guid in its default hyphenated form.
    /// </summary>
    private static string CreateKey(Guid sessionId, string key)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            throw new ArgumentException(nameof(key));
        }

        return $"{sessionId}:{key}";
    }
}
