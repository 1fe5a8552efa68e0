namespace LordaLin.Imms.Utilities;

/// <summary>Creates encrypted zips of database files; wraps <see cref="ZipEncryptionHelper"/>.</summary>
public interface IEncryptedDatabaseZipCreator
{
    /// <summary>Creates an encrypted zip of the database file and returns the zip path, or null.</summary>
    Task<string?> CreatePasswordProtectedZipAsync(string filePath, CancellationToken ct = default);
}

/// <summary>Default implementation of <see cref="IEncryptedDatabaseZipCreator"/>.</summary>
public sealed class EncryptedDatabaseZipCreator : IEncryptedDatabaseZipCreator
{
    /// <inheritdoc />
    public Task<string?> CreatePasswordProtectedZipAsync(string filePath, CancellationToken ct = default)
        => ZipEncryptionHelper.CreatePasswordProtectedZipAsync(filePath, ct);
}
