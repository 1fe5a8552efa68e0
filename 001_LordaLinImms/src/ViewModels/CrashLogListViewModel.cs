/*
 * Lists crash logs loaded from the crash manager and lets the user delete all of them or email
 * one, and an emailed log is removed on the next activation. LoadCrashLogsAsync replaces the
 * crashLogs source list each time it runs: after Initialize, on every crash-count change while
 * active, and after each deletion. EmailCrashLogAsync stores the log in emailCrashLog before
 * composing the message. OnActivated later deletes that log, and DeleteCrashLogAsync then clears
 * the field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.Maui.ApplicationModel.Communication;
using ReactiveUI;
using static LordaLin.Imms.Utilities.FuncDecorator;

namespace LordaLin.Imms.ViewModels;

public class CrashLogListViewModel : ViewModelWithBackStack<ViewModelBackStackParameter>
{
    private readonly ICrashManager crashManager;
    private readonly IEmail email;
    private readonly SourceList<CrashLog> crashLogs = new();
    /// <summary>
    /// Holds the log last passed to EmailCrashLogAsync until it has been deleted, and is null when
    /// no deletion is pending.
    /// </summary>
    private CrashLog emailCrashLog;

    public IObservableList<CrashLog> CrashLogs => crashLogs;
    public ReactiveCommand<Unit, Unit> CloseWindowCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteCrashLogsCommand { get; }

    public CrashLogListViewModel(IViewModelNavigator navigator, ICrashManager crashManager, IEmail email)
        : base(navigator)
    {
        this.crashManager = crashManager ?? throw new ArgumentNullException(nameof(crashManager));
        this.email = email ?? throw new ArgumentNullException(nameof(email));

        CloseWindowCommand = ReactiveCommand.CreateFromTask(
            FuncDecorator.SynchronizedTaskNoWait(DoCloseWindowAsync));

        DeleteCrashLogsCommand = ReactiveCommand.CreateFromTask(DeleteCrashLogsAsync);
    }

    public override Task Initialize(CancellationToken ct = default)
    {
        return LoadCrashLogsAsync(ct);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        // Reload the crash logs whenever the crash manager reports a change in the crash count.
        Observable.FromEventPattern<CrashLogsChangedEventArgs>(
                h => crashManager.CrashCountChanged += h,
                h => crashManager.CrashCountChanged -= h)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => LoadCrashLogsAsync().RunAndForget())
            .DisposeWith(disposables);

        // Check to see if there is a crash log that needs to be deleted after emailing it.
        if (emailCrashLog != null)
        {
            DeleteCrashLogAsync(emailCrashLog).RunAndForget();
        }
    }

    public async Task EmailCrashLogAsync(CrashLog crashLog, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(crashLog, nameof(crashLog));
        ct.ThrowIfCancellationRequested();

        List<string> recipients = ["crash-reports@example.com"];
        // Set before ComposeAsync, so the log stays pending for deletion at the next activation
        // even if composing fails afterwards.
        emailCrashLog = crashLog;
        await email.ComposeAsync(new EmailMessage
        {
            To = recipients,
            Subject = "[ZenviVan Mobile] Crash",
            Body = crashManager.GenerateCrashLogFileData(crashLog)
        });
    }

    private Task DoCloseWindowAsync(CancellationToken ct = default)
    {
        return Navigator.Close(this, ct: ct);
    }

    private async Task DeleteCrashLogsAsync(CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        // Deletes the items listed at this moment, then reloads so the list shows whatever the
        // manager still holds.
        await crashManager.DeleteAsync(crashLogs.Items, ct);
        await LoadCrashLogsAsync(ct);
    }

    private async Task LoadCrashLogsAsync(CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        crashLogs.Set(await crashManager.LoadAsync(ct));
    }

    private async Task DeleteCrashLogAsync(CrashLog crashLog, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(crashLog, nameof(crashLog));
        ct.ThrowIfCancellationRequested();

        await crashManager.DeleteAsync(crashLog, ct);

        // It is too easy for the user to forget to remove the crash report after emailing it.
        await LoadCrashLogsAsync(ct);
        // Cleared only after deletion and reload both succeed. If either throws, the field stays
        // set and the next activation tries again.
        emailCrashLog = null;
    }
}
