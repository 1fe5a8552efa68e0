/*
 * Commits an import transaction through the default SQLite retry policy, so a failed commit
 * attempt can be retried.
 */
using Microsoft.EntityFrameworkCore.Storage;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Import;

internal static class DataImportTransaction
{
	internal static Task CommitAsync(IDbContextTransaction tx, CancellationToken ct)
	{
		ArgumentNullException.ThrowIfNull(tx, nameof(tx));

		return SqliteRetryPolicy.Default.ExecuteAsync(() => tx.CommitAsync(ct), ct);
	}
}
