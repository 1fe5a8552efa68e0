using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Xunit;
using Task = System.Threading.Tasks.Task;

namespace LordaLin.Imms.Tests;

/// <summary>
/// The services' rules, reached through the registrations as App.Core makes them in the one started
/// program, with a session opened against the stand-in server.
/// </summary>
[Collection("Program")]
public class ServicesJobTests
{
    [Fact]
    public async Task SessionScopedServices_StartWithTheSession_AndStopWhenItEnds()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        var scoped = App.Services.GetServices<ISessionScopedService>().ToList();
        Assert.Contains(scoped, s => s is IServerUpdateQueueService);
        Assert.All(scoped, s => Assert.True(s.State == ServiceState.Running, s.GetType().Name));

        var appModel = App.Services.GetRequiredService<AppModel>();
        await appModel.EndUserSessionAsync(appModel.UserSession);

        Assert.Null(appModel.UserSession);
        Assert.All(scoped, s => Assert.Equal(ServiceState.Stopped, s.State));
    }

    /// <summary>
    /// A session ended while a screen's load runs a data action nested in its own (as a device's details load their
    /// sections): the database's close waits for the outer context, so the nested action is cancelled and the session ends.
    /// </summary>
    [Fact]
    public async Task SessionEnd_WhileADataActionRunsANestedOne_CancelsTheNestedOneAndEnds()
    {
        await StartedProgram.LoggedInAsync();
        var appModel = App.Services.GetRequiredService<AppModel>();
        var executor = App.Services.GetRequiredService<IDataActionExecutor>();
        var holding = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var outer = executor.Run(async (dc, ct) =>
        {
            holding.SetResult();
            await Task.Delay(2000);
            await executor.Run((inner, innerCt) => Task.CompletedTask);
        });
        await holding.Task;

        var ending = appModel.EndUserSessionAsync(appModel.UserSession);

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => outer.WaitAsync(TimeSpan.FromSeconds(30)));
        await ending.WaitAsync(TimeSpan.FromSeconds(30));
        Assert.Null(appModel.UserSession);
    }

    /// <summary>The session's first download, as the main screen runs it on login; the navigation screen is shown once it is over.</summary>
    private static Task<NavigationViewModel> SynchronizedSessionAsync() => StartedProgram.LoggedInAsync();

    /// <summary>
    /// The device list's export as ExportViewModel runs it: the list on screen builds its rows, and the
    /// export manager writes them with the CSV writer into the session's folder.
    /// </summary>
    [Fact]
    public async Task ExportManager_WritesACsvOfTheDeviceListsRows()
    {
        var navigation = await SynchronizedSessionAsync();
        await navigation.DisplayDevicesCommand.Execute().ToTask();
        var list = StartedProgram.Presenter.ViewModelStore.OfType<DeviceListViewModel>().First();

        var result = await App.Services.GetRequiredService<IExportManager>().ExportAsync(new CsvExportDeviceListConfiguration { ViewModel = list });

        Assert.NotNull(result.FilePath);
        var csv = await File.ReadAllTextAsync(result.FilePath);
        Assert.Contains("Pump P-1", csv);
        Assert.Contains("North plant", csv);
    }

    /// <summary>
    /// "Synchronize now": the download brings what another client changed on the server since the session's
    /// first download, then the pending uploads run.
    /// </summary>
    [Fact]
    public async Task SynchronizeNow_DownloadsWhatChangedOnTheServer_ThenRunsTheUploads()
    {
        await SynchronizedSessionAsync();
        var other = new ImmsClientFactory().NewImmsClient(ImmsServer.StandIn.HttpsAddress(await StartedProgram.Server));
        using (var login = await other.Authentication.Login(new LoginParameters { Username = "tech", Password = "tech-pass", Provider = "Internal" }))
        {
            Assert.True(login.Content.Success);
        }

        var name = "Opened elsewhere " + Guid.NewGuid();
        using (await other.SR.Create(new SRCreate
        {
            ActionId = Guid.NewGuid().ToString(),
            Entity = new SR_MDTO { Uuid = Guid.NewGuid().ToString(), Name = name, Contract = new Contract_DTO { Id = 100, ReferenceOnly = true } },
        }))
        {
        }

        var result = await App.Services.GetRequiredService<IDataSynchronizationProvider>().SynchronizeDataAsync();

        Assert.True(result.Succeeded, string.Join(", ", StartedProgram.Presenter.Shown.OfType<MessageViewModel>().Select(m => m.MessageText)));
        Assert.True(await App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) => dc.Set<SR>().AnyAsync(it => it.Name == name, ct)));
    }

    /// <summary>
    /// A file download with a progress message whose attempt was already cancelled (its progress view is then not
    /// shown): the download ends as cancelled instead of leaving its caller waiting.
    /// </summary>
    [Fact]
    public async Task FileDownload_WithAMessageAndACancelledAttempt_EndsAsCancelled()
    {
        await StartedProgram.LoggedInAsync();
        using var cancelled = new CancellationTokenSource();
        await cancelled.CancelAsync();
        using var download = new FileDownloadManager(App.Services.GetRequiredService<IViewModelNavigator>(), App.Services.GetRequiredService<INetworkActionExecutor>(),
            App.Services.GetRequiredService<INetworkActionMonitor>(), App.Services.GetRequiredService<IEventBus>());
        var action = new DownloadSrUpdateFile(App.Services.GetRequiredService<IFileManager>(), 300, 1, 26070, [1], FileManagerType.File);

        await Assert.ThrowsAnyAsync<OperationCanceledException>(
            () => download.DownloadFile(action, AppResources.DownloadingFile, CancellationToken.None, cancelled.Token).WaitAsync(TimeSpan.FromSeconds(30)));
        Assert.True(download.FileDownloadCancelled);
    }

    [Fact]
    public void LotoCategories_AreTheConfiguredNames_OrLotoWhenTheSettingIsBlank()
    {
        var configured = new InstanceSetting { LotoSrCategories = " Lockout , ,Tagout" };

        Assert.True(LotoCategoryResolver.IsLotoCategory(new SRCategory { Name = "lockout " }, configured));
        Assert.False(LotoCategoryResolver.IsLotoCategory(new SRCategory { Name = "LOTO" }, configured));
        Assert.True(LotoCategoryResolver.IsLotoCategory(new SRCategory { Name = "loto" }, new InstanceSetting()));
        Assert.False(LotoCategoryResolver.IsLotoCategory(null, configured));
    }

    [Fact]
    public async Task SqliteInListParameter_SelectsTheListedRows_AndAFlagOfZeroIgnoresTheList()
    {
        await using var connection = new SqliteConnection("Data Source=:memory:");
        await connection.OpenAsync();
        await using (var create = connection.CreateCommand())
        {
            create.CommandText = "create table DrawingAssembly(Id integer, ContractSyncId integer); insert into DrawingAssembly values (1, 10), (2, 20), (3, 30);";
            await create.ExecuteNonQueryAsync();
        }

        // The form GetDrawingDevicesNetworkAction uses: a 0/1 flag and an "in @list" of sync ids.
        Task<List<long>> Query(int filter) => SqliteQueryHelper.ToResultsWithIntegerParameters<long>(
            connection,
            "select Id from DrawingAssembly where (@filter = 0 or ContractSyncId in @contractSyncIds) order by Id",
            [("@filter", filter)],
            cmd => cmd.Parameters.Add(SqliteQueryHelper.CreateInParameter(cmd, "@contractSyncIds", new HashSet<long> { 10, 30 })));

        Assert.Equal([1L, 3L], await Query(1));
        Assert.Equal([1L, 2L, 3L], await Query(0));
    }
}
