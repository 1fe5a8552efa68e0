using System.Net;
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
using LordaLin.Imms.Utilities.DataLoader;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Task = System.Threading.Tasks.Task;

namespace LordaLin.Imms.Tests;

/// <summary>
/// Synchronisation and the session, as the user runs them: the first download of users of the other loader
/// types, the sync menu's commands, the progress view's cancel, and what follows when the server session ends.
/// Each test leaves the program logged in as tech on its navigation screen.
/// </summary>
[Collection("Program")]
public class SyncJobTests
{
    private static Task<bool> StoredAsync(long caseSyncId) =>
        App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) => dc.Set<SR>().AnyAsync(it => it.SyncId == caseSyncId, ct));

    private static string Messages() => string.Join(" | ", StartedProgram.Presenter.Shown.OfType<MessageViewModel>().Select(m => m.MessageText));

    /// <summary>SY3: a sustainment user's first download stores the cases assigned to the user.</summary>
    [Fact]
    public async Task AssignedWorkDownload_OfASustainmentUser_StoresTheAssignedCase()
    {
        try
        {
            await StartedProgram.LoggedInAsync("sustain", "sustain-pass");

            Assert.True(await StoredAsync(25300), Messages());
        }
        finally
        {
            await BackToTechAsync();
        }
    }

    /// <summary>SY5: the sync menu's add/remove contracts, with a second contract ticked, downloads that contract's data.</summary>
    [Fact]
    public async Task AddingASecondContract_FromTheSyncMenu_StoresItsData()
    {
        try
        {
            // Two readable contracts: the first download asks which to load; the user takes Plant North.
            var loggedIn = StartedProgram.LoggedInAsync("twocontracts", "two-pass");
            var first = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<ContractPickerViewModel>()
                .FirstOrDefault(p => p.Contracts.Count == 2), 60);
            Assert.NotNull(first);
            await first.ToggleSelectionCommand.Execute(first.Contracts.Items.Single(c => c.SyncId == 100)).ToTask();
            await first.SelectContractsCommand.Execute().ToTask();
            // The navigation screen follows the download (a resumed session of this user shows it without one).
            _ = loggedIn.ContinueWith(t => t.Exception, TaskScheduler.Default);
            var navigation = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<NavigationViewModel>().FirstOrDefault(), 120);
            Assert.False(await StoredAsync(25300));

            await navigation.ShowSynchronizationMenuCommand.Execute().ToTask();
            var menu = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<SynchronizationMenuViewModel>().FirstOrDefault());
            var adding = menu.AddRemoveContractsCommand.Execute().ToTask();
            var picker = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<ContractPickerViewModel>()
                .FirstOrDefault(p => p != first && p.Contracts.Count == 2));
            await picker.ToggleSelectionCommand.Execute(picker.Contracts.Items.Single(c => c.SyncId == 25100)).ToTask();
            await picker.SelectContractsCommand.Execute().ToTask();
            await adding;

            Assert.NotNull(await StartedProgram.UntilAsync(() => StoredAsync(25300).Result ? "stored" : null, 60));
            Assert.DoesNotContain(AppResources.ErrorSynchronizingDataIfPersistsContactSystemAdmin, Messages());
        }
        finally
        {
            await BackToTechAsync();
        }
    }

    /// <summary>SY10: the cancel of the first download's progress view ends on the login screen, the session closed.</summary>
    [Fact]
    public async Task CancellingTheFirstDownload_LeavesTheLoginScreen()
    {
        await StartedProgram.LoggedInAsync();
        var appModel = App.Services.GetRequiredService<AppModel>();
        try
        {
            var loggingIn = StartedProgram.LoggedInAsync("twocontracts", "two-pass");
            var picker = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<ContractPickerViewModel>()
                .FirstOrDefault(p => p.Contracts.Count == 2), 60);
            await picker.ToggleSelectionCommand.Execute(picker.Contracts.Items.Single(c => c.SyncId == 100)).ToTask();
            var shown = StartedProgram.Presenter.Shown.Count();
            await picker.SelectContractsCommand.Execute().ToTask();
            var progress = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(shown).OfType<ProgressViewModel>().FirstOrDefault(p => p.DisplayCancelButton));
            await progress.CancelCommand.Execute().ToTask();

            await Assert.ThrowsAnyAsync<Exception>(() => loggingIn);
            Assert.NotNull(await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<LoginViewModel>().FirstOrDefault()));
            Assert.Null(await StartedProgram.UntilAsync(() => appModel.UserSession == null ? null : appModel, 10));
        }
        finally
        {
            await BackToTechAsync();
        }
    }

    /// <summary>SY10: the cancel at the first download's first overlay (loading contracts, while the session still initializes) ends on the login screen, the session closed.</summary>
    [Fact]
    public async Task CancellingTheFirstDownloadAtItsFirstOverlay_LeavesTheLoginScreen()
    {
        await StartedProgram.LoggedInAsync();
        var appModel = App.Services.GetRequiredService<AppModel>();
        try
        {
            await appModel.EndUserSessionAsync(appModel.UserSession);
            var login = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<LoginViewModel>().FirstOrDefault());
            login.ServerUri = ImmsServer.StandIn.HttpsAddress(await StartedProgram.Server).ToString();
            login.SetSelectedAuthenticationProvider(await StartedProgram.UntilAsync(() => login.AuthenticationProviders.Items.FirstOrDefault(p => p.Name == "Internal")));
            (login.Username, login.Password) = ("twocontracts", "two-pass");
            var shown = StartedProgram.Presenter.Shown.Count();
            var loggingIn = login.LoginUser.Execute().ToTask();
            var progress = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(shown).OfType<ProgressViewModel>().FirstOrDefault(p => p.DisplayCancelButton));
            await progress.CancelCommand.Execute().ToTask();
            await loggingIn;

            Assert.NotNull(await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(shown).OfType<LoginViewModel>().FirstOrDefault(StartedProgram.Presenter.ViewModelStore.Contains)));
            Assert.Null(await StartedProgram.UntilAsync(() => appModel.UserSession == null ? null : appModel, 10));
            Assert.Empty(StartedProgram.Presenter.Shown.Skip(shown).OfType<ContractPickerViewModel>());
        }
        finally
        {
            await BackToTechAsync();
        }
    }

    /// <summary>SY10: "synchronize now" offers the cancel; the cancel leaves the navigation screen and no error.</summary>
    [Fact]
    public async Task CancellingSynchronizeNow_LeavesTheNavigationScreen()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        await navigation.ShowSynchronizationMenuCommand.Execute().ToTask();
        var menu = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<SynchronizationMenuViewModel>().FirstOrDefault());
        var shown = StartedProgram.Presenter.Shown.Count();

        var synchronizing = menu.SynchronizeDataCommand.Execute().ToTask();
        var progress = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(shown).OfType<ProgressViewModel>().FirstOrDefault(p => p.DisplayCancelButton));
        Assert.NotNull(progress);
        await progress.CancelCommand.Execute().ToTask();
        await synchronizing;

        Assert.Contains(navigation, StartedProgram.Presenter.ViewModelStore);
        Assert.Empty(StartedProgram.Presenter.Shown.Skip(shown).OfType<MessageViewModel>());
    }

    /// <summary>
    /// The full-sync reminder at 12 hours, confirmed, runs the sync; 12 hours after that sync the reminder shows again.
    /// </summary>
    [Fact]
    public async Task TheConfirmedTwelveHourReminder_ShowsAgainTwelveHoursAfterItsSync()
    {
        await StartedProgram.LoggedInAsync();
        var checker = App.Services.GetRequiredService<IStaticDataLastSyncChecker>();
        Task SyncedAgoAsync(int hours) => App.Services.GetRequiredService<IDataActionExecutor>()
            .Run((dc, ct) => App.Services.GetRequiredService<ILocalSettingManager>().SaveLastSync(dc, DateTime.Now.AddHours(-hours), ct));
        Task<MessageViewModel> ReminderAsync(int shown) => StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(shown)
            .OfType<MessageViewModel>().FirstOrDefault(m => m.MessageTitle == AppResources.DataSyncRecommended), 15);
        try
        {
            await SyncedAgoAsync(13);
            var shown = StartedProgram.Presenter.Shown.Count();
            var checking = checker.Check();
            var reminder = await ReminderAsync(shown);
            Assert.NotNull(reminder);
            await reminder.ConfirmCommand.Execute().ToTask();
            await checking;

            await SyncedAgoAsync(13);
            shown = StartedProgram.Presenter.Shown.Count();
            checking = checker.Check();
            var again = await ReminderAsync(shown);
            Assert.NotNull(again);
            await again.DismissCommand.Execute().ToTask();
            await checking;
        }
        finally
        {
            await SyncedAgoAsync(0);
        }
    }

    /// <summary>
    /// LG9: after the server session has ended, the sync menu's synchronize asks for the login; once the user
    /// has logged in again, the synchronisation runs and brings a case another client opened meanwhile.
    /// </summary>
    [Fact]
    public async Task SynchronizeAfterTheServerSessionEnded_RunsAgainAfterTheNewLogin()
    {
        try
        {
            var navigation = await StartedProgram.LoggedInAsync();
            await EndServerSessionAsync();
            var created = await CreateCaseElsewhereAsync();

            await navigation.ShowSynchronizationMenuCommand.Execute().ToTask();
            var menu = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<SynchronizationMenuViewModel>().FirstOrDefault());
            await menu.SynchronizeDataCommand.Execute().ToTask();
            var login = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<LoginViewModel>().FirstOrDefault());
            Assert.NotNull(login);
            await LogInAsync(login);

            Assert.NotNull(await StartedProgram.UntilAsync(() => StoredAsync(created).Result ? "stored" : null, 60));
        }
        finally
        {
            await LogInAgainIfEndedAsync();
        }
    }

    /// <summary>BG1: the session keep-alive stops once the server answers that the session has ended.</summary>
    [Fact]
    public async Task KeepAlive_StopsWhenTheServerSessionHasEnded()
    {
        try
        {
            await StartedProgram.LoggedInAsync();
            // The program's keep-alive, its ten-minute wait shortened to a tenth of a second.
            using var keepAlive = new SessionKeepAliveService(App.Services.GetRequiredService<INetworkActionExecutor>(),
                App.Services.GetRequiredService<IEventBus>(), App.Services.GetRequiredService<IBackgroundMonitor>(), new ShortWaits());
            await EndServerSessionAsync();

            await keepAlive.Start();

            Assert.NotNull(await StartedProgram.UntilAsync(() => keepAlive.State == ServiceState.Stopped ? "stopped" : null, 10));
        }
        finally
        {
            await LogInAgainIfEndedAsync();
        }
    }

    /// <summary>
    /// LG3: the seed's External provider shows the user field; with the user's name typed, closing its sign-in page leaves
    /// the login screen with no error, and the page followed as the sign-in window's browser follows it signs the user in.
    /// </summary>
    [Fact]
    public async Task TheExternalSignInPage_ClosedLeavesTheLoginScreen_FollowedSignsTheTypedUserIn()
    {
        await StartedProgram.LoggedInAsync();
        var appModel = App.Services.GetRequiredService<AppModel>();
        try
        {
            await appModel.EndUserSessionAsync(appModel.UserSession);
            var login = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<LoginViewModel>().FirstOrDefault());
            login.ServerUri = ImmsServer.StandIn.HttpsAddress(await StartedProgram.Server).ToString();
            var provider = await StartedProgram.UntilAsync(() => login.AuthenticationProviders.Items.FirstOrDefault(p => p.Name == "External"));
            // Shown, the user field waits for the name instead of the provider's chip signing in with none.
            Assert.True(provider.ShouldDisplayUsernameField());
            login.SetSelectedAuthenticationProvider(provider);
            async Task<(ExternalLoginViewModel Page, Task LoggingIn)> SignInPageAsync()
            {
                login.Username = "exttech";
                var shown = StartedProgram.Presenter.Shown.Count();
                var loggingIn = login.LoginUser.Execute().ToTask();
                return (await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(shown).OfType<ExternalLoginViewModel>().FirstOrDefault()), loggingIn);
            }

            var (page, loggingIn) = await SignInPageAsync();
            Assert.NotNull(page);
            await page.CloseWindowAsync();
            await loggingIn;
            Assert.True(string.IsNullOrEmpty(login.ErrorMessage), login.ErrorMessage);
            Assert.Null(appModel.UserSession);

            // The page sends the browser back to the server: the window hands that address to the login.
            (page, loggingIn) = await SignInPageAsync();
            using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            using var answer = await browser.GetAsync(page.RedirectUrl);
            Assert.True(answer.Headers.Location != null, answer.StatusCode.ToString());
            await page.Login.Execute(answer.Headers.Location.AbsoluteUri).ToTask();
            await loggingIn;
            Assert.NotNull(await StartedProgram.UntilAsync(() => appModel.UserSession is { UserName: "exttech" } ? appModel : null, 60));
        }
        finally
        {
            await BackToTechAsync();
        }
    }

    /// <summary>
    /// LG3: the address the browser follows back to the server, handed to the sign-in page as its window hands it over
    /// (the page's Login invoked, which waits for the page to allow it), signs the typed user in.
    /// </summary>
    [Fact]
    public async Task TheExternalSignInPage_TakesTheFollowedAddressAsItsWindowHandsItOver()
    {
        await StartedProgram.LoggedInAsync();
        var appModel = App.Services.GetRequiredService<AppModel>();
        ExternalLoginViewModel page = null;
        try
        {
            await appModel.EndUserSessionAsync(appModel.UserSession);
            var login = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<LoginViewModel>().FirstOrDefault());
            login.ServerUri = ImmsServer.StandIn.HttpsAddress(await StartedProgram.Server).ToString();
            login.SetSelectedAuthenticationProvider(await StartedProgram.UntilAsync(() => login.AuthenticationProviders.Items.FirstOrDefault(p => p.Name == "External")));
            login.Username = "exttech";
            var shown = StartedProgram.Presenter.Shown.Count();
            var loggingIn = login.LoginUser.Execute().ToTask();
            page = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(shown).OfType<ExternalLoginViewModel>().FirstOrDefault());

            using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            using var answer = await browser.GetAsync(page.RedirectUrl);
            page.Login.InvokeCommand(answer.Headers.Location!.AbsoluteUri);
            Assert.NotNull(await StartedProgram.UntilAsync(() => appModel.UserSession is { UserName: "exttech" } ? appModel : null, 60));
            await loggingIn;
        }
        finally
        {
            // A page left open keeps the login waiting for it.
            if (page != null && StartedProgram.Presenter.ViewModelStore.Contains(page))
            {
                await page.CloseWindowAsync();
            }

            await BackToTechAsync();
        }
    }

    /// <summary>LG4: closing the smart-card certificate dialog without a choice leaves the login screen, with no error.</summary>
    [Fact]
    public async Task ClosingTheCertificateDialog_LeavesTheLoginScreenWithoutAnError()
    {
        await StartedProgram.LoggedInAsync();
        var appModel = App.Services.GetRequiredService<AppModel>();
        try
        {
            await appModel.EndUserSessionAsync(appModel.UserSession);
            var login = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<LoginViewModel>().FirstOrDefault());
            login.ServerUri = ImmsServer.StandIn.HttpsAddress(await StartedProgram.Server).ToString();
            login.SetSelectedAuthenticationProvider(await StartedProgram.UntilAsync(() => login.AuthenticationProviders.Items.FirstOrDefault(p => p.Name == "PKI")));
            var shown = StartedProgram.Presenter.Shown.Count();

            await login.LoginUser.Execute().ToTask();

            Assert.True(string.IsNullOrEmpty(login.ErrorMessage), login.ErrorMessage);
            Assert.Empty(StartedProgram.Presenter.Shown.Skip(shown).OfType<MessageViewModel>());
            Assert.Contains(login, StartedProgram.Presenter.ViewModelStore);
            Assert.Null(appModel.UserSession);
        }
        finally
        {
            await BackToTechAsync();
        }
    }

    /// <summary>
    /// SY8: a case whose upload the server refuses (a field its validation requires is missing) stays in the queue as a
    /// conflict; the sync menu's synchronize keeps the local case while its upload is queued, and the third refusal rolls
    /// the create back.
    /// </summary>
    [Fact]
    public async Task SynchronizeWithARefusedCaseUpload_KeepsTheLocalCaseWhileItsUploadIsQueued()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        var state = await StartedProgram.ServerStateAsync();
        var name = "Refused " + Guid.NewGuid();
        var before = StartedProgram.Presenter.ViewModelStore.ToList();
        state.RequiredOnCreate.Add(("SR", "Description"));
        try
        {
            await navigation.DisplayCasesCommand.Execute().ToTask();
            var list = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<CaseListViewModel>().FirstOrDefault());
            await list.ShowCaseCreationFormCommand.Execute().ToTask();
            var symptoms = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<CaseUpdateSymptomPickerListViewModel>().FirstOrDefault(v => !before.Contains(v)));
            await StartedProgram.UntilAsync(() => symptoms.Items.Items.Any(i => i.Name == "Noise") ? symptoms : null);
            await symptoms.SelectItemCommand.Execute(symptoms.Items.Items.First(i => i.Name == "Noise")).ToTask();
            await symptoms.ConfirmSelectionCommand.Execute().ToTask();
            var form = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<CaseUpdateFormViewModel>().FirstOrDefault(v => !before.Contains(v)));
            form.Model.Name = name;
            Assert.True(await form.SaveFormCommand.Execute().ToTask());
            // The refused upload waits in the queue as a conflict, the queue blocked on it.
            var queue = App.Services.GetRequiredService<IServerUpdateQueueService>();
            Assert.NotNull(await StartedProgram.UntilAsync(() => CreateJobAsync(name).Result is { Status: ServerUpdateStatus.Conflict } job && queue.IsQueueBlocked ? job : null, 60));

            // The user's synchronize retries the upload (refused again) and keeps the case, without an error.
            var shown = StartedProgram.Presenter.Shown.Count();
            await SynchronizeFromTheMenuAsync(navigation);
            Assert.NotNull(await StartedProgram.UntilAsync(() => CreateJobAsync(name).Result is { Status: ServerUpdateStatus.Conflict, Conflicts: 2 } job && queue.IsQueueBlocked ? job : null, 60));
            Assert.True(await LocalCaseAsync(name), Messages());
            Assert.Empty(StartedProgram.Presenter.Shown.Skip(shown).OfType<MessageViewModel>());

            // The third refusal rolls the create back: the local case goes and the job ends rolled back.
            await SynchronizeFromTheMenuAsync(navigation);
            Assert.NotNull(await StartedProgram.UntilAsync(() => CreateJobAsync(name).Result is { Status: ServerUpdateStatus.RolledBack } job ? job : null, 60));
            Assert.NotNull(await StartedProgram.UntilAsync(() => LocalCaseAsync(name).Result ? null : name, 60));
        }
        finally
        {
            state.RequiredOnCreate.Clear();
            foreach (var details in StartedProgram.Presenter.ViewModelStore.OfType<CaseDetailsTabContainerViewModel>().Except(before).ToList())
            {
                await App.Services.GetRequiredService<IViewModelNavigator>().Close(details);
            }

            await BackToTechAsync();
        }
    }

    /// <summary>
    /// The device list the user opened under All Systems (a screen bound to no system) stays among the recent screens
    /// when a synchronize checks the systems of the recent screens (here also North plant's case list).
    /// </summary>
    [Fact]
    public async Task Synchronize_KeepsTheRecentDeviceListOfAllSystems()
    {
        var navigation = await StartedProgram.LoggedInAsync();
        var main = StartedProgram.Presenter.Shown.OfType<MainViewModel>().Last();
        await main.DisplayProjectHierarchyCommand.Execute().ToTask();
        var systems = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<ProjectListViewModel>().LastOrDefault(p => p.ListItems.Items.Any(s => s.Name == "North plant")));
        await systems.ProjectClickCommand.Execute(systems.ListItems.Items.First(s => s.Name == "North plant")).ToTask();
        await StartedProgram.UntilAsync(() => navigation.DeviceContainer.SystemSyncId == 210 ? navigation : null);
        await DrawingJobTests.AllSystemsAsync(navigation);
        await navigation.DisplayDevicesCommand.Execute().ToTask();
        var recent = App.Services.GetRequiredService<IRecentScreenManager>();
        await StartedProgram.UntilAsync(() => recent.GetScreensOfType<DeviceListViewModel.Parameter>().FirstOrDefault(p => p.DeviceContainer.SystemId == 0));

        var checkedScreens = new TaskCompletionSource();
        using (App.Services.GetRequiredService<IEventBus>().Subscribe<ScreenAccessibilityUpdatedEvent>(_ => checkedScreens.TrySetResult()))
        {
            await SynchronizeFromTheMenuAsync(navigation);
            await checkedScreens.Task.WaitAsync(TimeSpan.FromSeconds(60));
        }

        Assert.Contains(recent.GetScreensOfType<DeviceListViewModel.Parameter>(), p => p.DeviceContainer.SystemId == 0);
    }

    /// <summary>
    /// A contract's asset download since a date brings only the assets changed after it: an asset the server has not
    /// changed since keeps what is stored of it.
    /// </summary>
    [Fact]
    public async Task AssetDownloadSinceADate_LeavesTheAssetsUnchangedSinceAsStored()
    {
        await StartedProgram.LoggedInAsync();
        var client = App.Services.GetRequiredService<IImmsClientFactory>().NewImmsClient(App.Services.GetRequiredService<IHasUserSession>().UserSession.Uri);
        var executor = App.Services.GetRequiredService<IDataActionExecutor>();
        var since = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var stored = await executor.Run((dc, ct) => dc.Set<Asset>().Where(it => it.SyncId == 23040).Select(it => it.Name).SingleAsync(ct));
        try
        {
            await executor.Run((dc, ct) => dc.Set<Asset>().Where(it => it.SyncId == 23040).ExecuteUpdateAsync(u => u.SetProperty(it => it.Name, "Renamed here"), ct));

            await executor.Run((dc, ct) => new GetAssetsByContractNetworkAction(new HashSet<long> { 100 }, since, DataLoaderType.Contract).Execute(dc, client, ct));

            Assert.Equal("Renamed here", await executor.Run((dc, ct) => dc.Set<Asset>().Where(it => it.SyncId == 23040).Select(it => it.Name).SingleAsync(ct)));
        }
        finally
        {
            await executor.Run((dc, ct) => dc.Set<Asset>().Where(it => it.SyncId == 23040).ExecuteUpdateAsync(u => u.SetProperty(it => it.Name, stored), ct));
        }
    }

    /// <summary>The sync menu's synchronize, as the user taps it, until its progress view has closed.</summary>
    private static async Task SynchronizeFromTheMenuAsync(NavigationViewModel navigation)
    {
        await navigation.ShowSynchronizationMenuCommand.Execute().ToTask();
        var menu = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<SynchronizationMenuViewModel>().FirstOrDefault());
        var shown = StartedProgram.Presenter.Shown.Count();
        await menu.SynchronizeDataCommand.Execute().ToTask();
        Assert.NotNull(await StartedProgram.UntilAsync(() => StartedProgram.Presenter.Shown.Skip(shown).OfType<ProgressViewModel>().Any()
            && !StartedProgram.Presenter.ViewModelStore.OfType<ProgressViewModel>().Any() ? menu : null, 120));
    }

    private static Task<bool> LocalCaseAsync(string name) =>
        App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) => dc.Set<SR>().AnyAsync(it => it.Name == name, ct));

    /// <summary>The upload job of the case of that name (its create's payload holds the name), or null.</summary>
    private static Task<ServerUpdateJob> CreateJobAsync(string name) =>
        App.Services.GetRequiredService<IDataActionExecutor>().Run((dc, ct) => dc.Set<ServerUpdateJob>().AsNoTracking()
            .OrderByDescending(it => it.Id).FirstOrDefaultAsync(it => it.Type.Contains(nameof(CreateCaseServerAction)) && it.Description.Contains(name), ct));

    /// <summary>Ends the program's session on the server, as an expiry does (the client keeps its cookie).</summary>
    private static async Task EndServerSessionAsync()
    {
        var uri = App.Services.GetRequiredService<IHasUserSession>().UserSession.Uri;
        var client = App.Services.GetRequiredService<IImmsClientFactory>().NewImmsClient(uri);
        var token = client.Cookies.GetCookies(client.BaseUri).OfType<Cookie>().Single(c => c.Name == ImmsServer.AuthEndpoints.SessionCookie).Value;
        Assert.True((await StartedProgram.ServerStateAsync()).EndSession(token));
    }

    /// <summary>A case tech opens from another client; returns its server id.</summary>
    private static async Task<long> CreateCaseElsewhereAsync()
    {
        var other = new ImmsClientFactory().NewImmsClient(ImmsServer.StandIn.HttpsAddress(await StartedProgram.Server));
        using (var login = await other.Authentication.Login(new LoginParameters { Username = "tech", Password = "tech-pass", Provider = "Internal" }))
        {
            Assert.True(login.Content.Success);
        }

        using var created = await other.SR.Create(new SRCreate
        {
            ActionId = Guid.NewGuid().ToString(),
            Entity = new SR_MDTO { Uuid = Guid.NewGuid().ToString(), Name = "Opened meanwhile " + Guid.NewGuid(), Contract = new Contract_DTO { Id = 100, ReferenceOnly = true } },
        });
        return created.Content.Data.Single().Id;
    }

    /// <summary>The login screen's fields as the user fills them, then LoginUser.</summary>
    private static async Task LogInAsync(LoginViewModel login)
    {
        login.ServerUri = ImmsServer.StandIn.HttpsAddress(await StartedProgram.Server).ToString();
        var provider = await StartedProgram.UntilAsync(() => login.AuthenticationProviders.Items.FirstOrDefault(p => p.Name == "Internal"));
        login.SetSelectedAuthenticationProvider(provider);
        login.Username = "tech";
        login.Password = "tech-pass";
        await login.LoginUser.Execute().ToTask();
    }

    /// <summary>When the server no longer knows the program's session, the user logs in again on the login screen.</summary>
    private static async Task LogInAgainIfEndedAsync()
    {
        var uri = App.Services.GetRequiredService<IHasUserSession>().UserSession?.Uri;
        var client = uri == null ? null : App.Services.GetRequiredService<IImmsClientFactory>().NewImmsClient(uri);
        var token = client?.Cookies.GetCookies(client.BaseUri).OfType<Cookie>().FirstOrDefault(c => c.Name == ImmsServer.AuthEndpoints.SessionCookie)?.Value;
        if (token != null && (await StartedProgram.ServerStateAsync()).SessionUser(token) == null)
        {
            var login = StartedProgram.Presenter.ViewModelStore.OfType<LoginViewModel>().FirstOrDefault();
            if (login == null)
            {
                await App.Services.GetRequiredService<IViewModelNavigator>().NavigateLogin(null);
                login = await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<LoginViewModel>().FirstOrDefault());
            }

            await LogInAsync(login);
        }

        await BackToTechAsync();
    }

    /// <summary>
    /// Back to tech on the navigation screen: another user's session is logged out and tech logs in on the login
    /// screen (a login that resumes tech's stored session opens the navigation screen without a download).
    /// </summary>
    private static async Task BackToTechAsync()
    {
        var appModel = App.Services.GetRequiredService<AppModel>();
        if (appModel.UserSession is { } open && open.UserName != "tech")
        {
            await appModel.EndUserSessionAsync(open);
        }

        if (appModel.UserSession == null)
        {
            await LogInAsync(await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<LoginViewModel>().FirstOrDefault()));
            await StartedProgram.UntilAsync(() => StartedProgram.Presenter.ViewModelStore.OfType<NavigationViewModel>().FirstOrDefault(), 120);
        }

        await StartedProgram.LoggedInAsync();
    }

    /// <summary>The system clock, with every wait a six-thousandth as long (ten minutes become a tenth of a second).</summary>
    private sealed class ShortWaits : TimeProvider
    {
        public override ITimer CreateTimer(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period) =>
            base.CreateTimer(callback, state, dueTime == Timeout.InfiniteTimeSpan ? dueTime : dueTime / 6000,
                period == Timeout.InfiniteTimeSpan ? period : period / 6000);
    }
}
