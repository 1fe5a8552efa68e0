/*
 * Backs the screen shown when the application database fails its integrity check, and offers two
 * ways out: automatic recovery or a full reset. SetParameter must run first, because it stores the
 * database path and fills the corruption and error texts from the integrity result. The automatic
 * recovery command builds a validator over that path, runs recovery and reports the outcome in
 * RecoveryStatusMessage. While it runs, IsRecovering is true. The reset command asks for
 * confirmation, then records the event, starts ending the user session and closes the screen.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Reactive;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DatabaseRecoveryViewModel : ViewModelWithBackStack<DatabaseRecoveryViewModel.Parameter>
{
    private readonly ILogger<DatabaseRecoveryViewModel> logger;
    private readonly IMessagePresenter messagePresenter;

    /// <summary>
    /// Null until SetParameter runs. TryAutomaticRecoveryAsync inserts it directly into the
    /// connection string.
    /// </summary>
    public string? DatabasePath { get; private set; }

    /// <summary>
    /// True only while TryAutomaticRecoveryAsync runs. Its finally block clears it on success,
    /// failure or cancellation.
    /// </summary>
    [Reactive]
    private bool isRecovering;

    [Reactive]
    private string corruptionMessage = string.Empty;

    [Reactive]
    private string errorMessage = string.Empty;

    [Reactive]
    private string recoveryStatusMessage = string.Empty;

    public ReactiveCommand<Unit, Unit> TryAutomaticRecoveryCommand { get; }

    public ReactiveCommand<Unit, Unit> ResetDatabaseCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public DatabaseRecoveryViewModel(
        IViewModelNavigator navigator, 
        ILogger<DatabaseRecoveryViewModel> logger,
        IMessagePresenter messagePresenter) : base(navigator)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));

        TryAutomaticRecoveryCommand = LockableReactiveCommand.CreateFromTask(TryAutomaticRecoveryAsync);
        ResetDatabaseCommand = LockableReactiveCommand.CreateFromTask(ResetDatabaseAsync);
        CloseCommand = LockableReactiveCommand.CreateFromTask(Close);
    }

    public override void SetParameter(Parameter parameter)
    {
        ArgumentNullException.ThrowIfNull(parameter);
        base.SetParameter(parameter);

        DatabasePath = parameter.DatabasePath;
        // Uses "Unknown" as the corruption level when IntegrityResult is null.
        CorruptionMessage = string.Format(
            AppResources.ApplicationDatabaseIsCorrupted,
            parameter.IntegrityResult?.CorruptionLevel.ToString() ?? "Unknown")
            ?? string.Empty;
        ErrorMessage = parameter.IntegrityResult?.ErrorMessage ?? string.Empty;
        // Clears any status left from an earlier recovery attempt, so the screen starts blank each
        // time it receives a parameter.
        RecoveryStatusMessage = string.Empty;
    }

    private async Task TryAutomaticRecoveryAsync(CancellationToken ct)
    {
        IsRecovering = true;
        RecoveryStatusMessage = AppResources.AttemptingRecovery;

        try
        {
            // Pooling=False keeps the recovery connection from being kept in a connection pool
            // after use.
            var validator = new DatabaseIntegrityValidator(
                $"Data Source={DatabasePath};Pooling=False",
                Logging.GetLogger<DatabaseIntegrityValidator>());

            var result = await validator.RecoverDatabaseAsync(ct);

            // Joins the outcome label with the validator's message, so a failed attempt reads
            // "<RecoveryFailed>: <message>".
            RecoveryStatusMessage = (result.RecoverySuccessful ? AppResources.RecoverySuccessful : AppResources.RecoveryFailed) + ": " + result.Message;

            // The full-sync notice is awaited, so the recovery flag stays set until the user
            // dismisses it.
            if (result.RequiresFullSync)
            {
                await messagePresenter.Present(
                    AppResources.DatabaseRecovery,
                    AppResources.RecoveryRequiresFullSync,
                    false,
                    null,
                    AppResources.Ok,
                    false,
                    true,
                    null,
                    ct);
            }

        }
        catch (Exception ex)
        {
            // Cancellation exceptions also land here, because the catch takes every Exception.
            // They are shown as a failed recovery.
            logger.LogError(ex, "Automatic recovery failed");
            RecoveryStatusMessage = AppResources.RecoveryFailed + ": " + ex.Message;
        }
        finally
        {
            IsRecovering = false;
        }
    }

    private async Task ResetDatabaseAsync(CancellationToken ct)
    {
        // Awaits the dialog. A null result or a negative answer leaves the database untouched.
        var result = await messagePresenter.Present(
            AppResources.ResetDatabase,
            AppResources.AreYouSureYouWantToResetDatabase,
            true,
            AppResources.ResetDatabase,
            AppResources.Cancel,
            true,
            false,
            null,
            ct);

        if (result is null || !await result.Result)
            return;

        // The exception is created only for error tracking and is never thrown.
        Logger.LogWarning("Resetting application database due to corruption");
        var exception = new InvalidOperationException("Resetting application database due to corruption");
        CrashHelper.TrackError(exception);

        // Runs without waiting and with CancellationToken.None, so ending the session is not tied
        // to this command's token, and the screen closes right away.
        App.Services.GetRequiredService<AppModel>()
            .EndUserSessionAsync(CancellationToken.None).RunAndForget();

        await Close(ct);
    }

    /// <summary>
    /// Both members are required, so every navigation to this screen supplies an integrity result
    /// and a path.
    /// </summary>
    public sealed class Parameter : BaseScreenParameter
    {
        public required DatabaseIntegrityResult IntegrityResult { get; init; }

        public required string DatabasePath { get; init; }
    }
}
