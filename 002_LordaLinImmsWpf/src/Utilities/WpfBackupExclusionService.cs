using LordaLin.Imms.Services;

namespace LordaLin.Imms.Wpf.Utilities;

public sealed class WpfBackupExclusionService : IBackupExclusionService
{
    /// <summary>
    /// Intentionally a no-op on Windows.
    /// </summary>
    public Task ExcludeFromBackupAsync(string path, CancellationToken ct = default)
    {
        // Windows files are not backed up by default, so we do not have to do anything.
        return Task.CompletedTask;
    }
}
