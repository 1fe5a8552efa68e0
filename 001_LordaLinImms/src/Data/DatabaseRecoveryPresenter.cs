using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Data;

/// <summary>
/// Presents the database recovery UI when corruption is detected.
/// It validates the database and navigates to the DatabaseRecoveryViewModel with the validation result.
/// </summary>
internal static class DatabaseRecoveryPresenter
{
    /// <summary>
    /// Prevents concurrent presentation of multiple recovery UIs.
    /// </summary>
    private static int isPresenting;

    /// <summary>
    /// Validates the database and shows the database recovery UI.
    /// </summary>
    /// <param name="connectionString">The SQLite connection string to validate.</param>
    /// <param name="logger">Logger for diagnostics; if null, errors are silenced.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public static async Task ShowAsync(string connectionString, ILogger logger, CancellationToken ct)
    {
        // An empty connection string returns before the guard is taken, so the flag cannot be left
        // set.
        if (string.IsNullOrWhiteSpace(connectionString)) return;

        // Prevent duplicate UI presentation; another call is already handling recovery.
        if (Interlocked.CompareExchange(ref isPresenting, 1, 0) == 1) return;

        try
        {
            var builder = new SqliteConnectionStringBuilder(connectionString);
            // This return runs inside the try, so the finally still clears the flag.
            if (string.IsNullOrWhiteSpace(builder.DataSource)) return;

            // Validate database integrity
            var validator = new DatabaseIntegrityValidator(connectionString, Logging.GetLogger<DatabaseIntegrityValidator>());
            var integrityResult = await validator.ValidateDatabaseAsync(ct);

            // Raise the recovery UI
            var viewModelNavigator = App.Services.GetRequiredService<IViewModelNavigator>();
            var parameter = new DatabaseRecoveryViewModel.Parameter
            {
                IntegrityResult = integrityResult,
                DatabasePath = builder.DataSource
            };

            await viewModelNavigator.Navigate<DatabaseRecoveryViewModel, DatabaseRecoveryViewModel.Parameter>(parameter, null, ct);
        }
        catch (Exception ex)
        {
            // Every failure, including cancellation, is logged and swallowed. A null logger drops
            // it with no output.
            logger?.LogError(ex, "Failed to present database recovery UI");
        }
        finally
        {
            // The flag is cleared only after navigation finishes or fails, so a new request can
            // then show the UI again.
            Interlocked.Exchange(ref isPresenting, 0);
        }
    }
}
