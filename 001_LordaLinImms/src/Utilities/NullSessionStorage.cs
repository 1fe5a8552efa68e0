/*
 * Implements session storage that stores nothing: reads always return null, writes finish at once
 * with no effect, and Remove always reports false.
 */
namespace LordaLin.Imms.Utilities;

public sealed class NullSessionStorage : ISecureSessionStorage
{
    public Task<string?> GetAsync(Guid sessionId, string key)
    {
        return Task.FromResult<string?>(null);
    }

    public Task SetAsync(Guid sessionId, string key, string? value)
    {
        return Task.CompletedTask;
    }

    public bool Remove(Guid sessionId, string key)
    {
        return false;
    }
}
