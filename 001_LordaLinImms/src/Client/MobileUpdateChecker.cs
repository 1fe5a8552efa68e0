using System.Text;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace LordaLin.Imms.Client;

/// <summary>
/// Checks for mobile app updates
/// </summary>
public sealed class MobileUpdateChecker : IMobileUpdateChecker
{
    /// <summary>
    /// The navigator.
    /// </summary>
    private readonly IViewModelNavigator navigator;

    /// <summary>
    /// The data action executor.
    /// </summary>
    private readonly IDataActionExecutor dataActionExecutor;

    /// <summary>
    /// The client factory.
    /// </summary>
    private readonly IImmsClientFactory clientFactory;

    /// <summary>
    /// The has user session.
    /// </summary>
    private readonly IHasUserSession hasUserSession;

    /// <summary>
    /// The logger.
    /// </summary>
    private readonly ILogger logger;

    /// <summary>
    /// The main thread.
    /// </summary>
    private readonly IMainThread mainThread;

    /// <summary>
    /// The semaphore to help concurrency.
    /// </summary>
    private readonly SemaphoreSlim semaphore;

    /// <summary>
    /// Initializes a new instance of the <see cref="MobileUpdateChecker"/> class.
    /// </summary>
    /// <param name="navigator">The navigator.</param>
    /// <param name="dataActionExecutor">The data action executor.</param>
    /// <param name="clientFactory">The client factory.</param>
    /// <param name="hasUserSession">The has user session.</param>
    /// <param name="mainThread">The main thread.</param>
    /// <exception cref="ArgumentNullException"><paramref name="navigator"/> is <see langword="null"/>.
    /// -or-
    /// <paramref name="dataActionExecutor"/> is <see langword="null"/>.
    /// -or-
    /// <paramref name="clientFactory"/> is <see langword="null"/>.
    /// -or-
    /// <paramref name="hasUserSession"/> is <see langword="null"/>.
    /// -or-
    /// <paramref name="mainThread"/> is <see langword="null"/>.</exception>
    public MobileUpdateChecker(
        IViewModelNavigator navigator,
        IDataActionExecutor dataActionExecutor,
        IImmsClientFactory clientFactory,
        IHasUserSession hasUserSession,
        IMainThread mainThread)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        logger = Logging.GetLogger<MobileUpdateChecker>();
        this.mainThread = mainThread ?? throw new ArgumentNullException(nameof(mainThread));

        // A single-slot semaphore serialises CheckForUpdate, so two overlapping calls never show
        // two update dialogs at once.
        semaphore = new SemaphoreSlim(1, 1);
    }

    /// <summary>
    /// Gets the version server.
    /// </summary>
    private const string VersionServer = "static.updates.example";

    /// <summary>
    /// The windows version file name.
    /// </summary>
    private const string VersionWindowsFile = "zenvivan.windows.txt";

    /// <summary>
    /// The android version file name.
    /// </summary>
    private const string VersionAndroidFile = "zenvivan.android.txt";

    /// <summary>
    /// The ios app store version file name.
    /// Only linked when there is a client in appstore we support when it is live
    /// </summary>
    private const string VersionIosAppstoreFile = "zenvivan.ios.appstore.txt";

    /// <summary>
    /// The ios enterprise version file name.
    /// </summary>
    private const string VersionIosEnterpriseFile = "zenvivan.ios.enterprise.txt";

    public async Task CheckForUpdate(CancellationToken ct = default)
    {
        // we only lock and check version if users want to.
        await semaphore.WaitAsync(ct);
        // Every failure, including a cancelled wait inside the executor, is swallowed and reported
        // as ignored, so a failed check never reaches the caller.
        try
        {
            await dataActionExecutor.Run(async (dc, innerCt) =>
            {
                // check app version only if feedback is enabled
                var isFeedbackEnabled = (await InstanceSettingQueries.GetInstanceSettingAsync(dc, innerCt))?.FeedbackSetting?.JiraFeedbackEnabled;
                // A null setting or missing feedback section counts as disabled; only an explicit
                // true goes on to the network check.
                if (isFeedbackEnabled != true)
                {
                    return;
                }

                // get new version.
                await DoCheckForUpdateAsync(innerCt);
            }, ct);
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
        }
        finally
        {
            // Release runs only after WaitAsync succeeded; a cancelled wait throws before the try,
            // so the count is never released twice.
            semaphore.Release();
        }
    }

    /// <summary>
    /// The update links
    /// </summary>
    private const string UpdateWindowsUrl = "https://www.downloads.example/download-for-windows.html";
    private const string UpdateIosAppstoreUrl = "https://apps.apple.com/us/app/zenvivan-mobile/<APP_STORE_APP_ID>";
    private const string UpdateIosEnterpriseUrl = "https://portal.manage.microsoft.com/apps/<INTUNE_APP_ID>";

    /// <summary>
    /// Implementation of CheckForUpdate.
    /// </summary>
    /// <param name="ct">The cancellation token.</param>
    private async Task DoCheckForUpdateAsync(CancellationToken ct)
    {
        // get new version.
        var newVersion = await GetNewVersionAsync(ct);
        if (newVersion == null)
        {
            // no version to upgrade
            return;
        }

        // show update message.
        await ShowUpdateMessageAsync(newVersion, ct);
    }

    /// <summary>
    /// Gets the new version from the web.
    /// </summary>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>The new valid version, otherwise null.</returns>
    private async Task<string?> GetNewVersionAsync(CancellationToken ct)
    {
        // Get the url to get new version.
        var url = GetVersionUrl();
        if (string.IsNullOrEmpty(url))
        {
            return null;
        }
        // A fresh client per check, disposed in the finally below, so no connection outlives one
        // check.
        HttpClient client = new HttpClient();
        // Try get new version.
        try
        {
            using var stream = await client.GetStreamAsync(url, ct);
            // Parse the new version.
            string newVersionString = await new StreamReader(stream, Encoding.UTF8).ReadToEndAsync(ct);
            // The file body is parsed as a whole after trimming surrounding whitespace; several lines
            // will make parsing fail and the check end with no update.
            var newVersion = SemanticVersion.Parse(newVersionString.Trim());
            if (newVersion == null)
            {
                // can not parse it.
                return null;
            }

            // Get api version.
            var apiVersionResult = await clientFactory.NewImmsClient(hasUserSession.UserSession!.Uri).AuthenticationProvider.AllEntities(ct);
            if (apiVersionResult.Content.ApiVersion == null)
            {
                return null;
            }
            var apiVersion = SemanticVersion.Parse(apiVersionResult.Content.ApiVersion);
            if (apiVersion == null)
            {
                // can not parse it.
                return null;
            }

            // check compatibility between new version and api version
            if (apiVersion.Major != newVersion.Major || apiVersion.Minor != newVersion.Minor || apiVersion.Patch != newVersion.Patch)
            {
                // not compatible.
                return null;
            }

            // Parse the old version.
            var oldVersion = SemanticVersion.Parse(GetCurrentVersion());
            if (oldVersion == null)
            {
                // can not parse it.
                return null;
            }

            // Return version string if there is a new version.
            return newVersion > oldVersion ? newVersion.Raw : null;
        }
        finally
        {
            client?.Dispose();
        }
    }

    /// <summary>
    /// Gets the current version.
    /// </summary>
    /// <returns>The current version.</returns>
    private static string GetCurrentVersion()
    {
        // get current version
        var version = App.Essentials.Get<IVersionTracking>();
        // Apple platforms carry the full dotted version in the build number, others in the version
        // string.
        var currentVersion = AppDeviceIdiom.IsApple ? version.CurrentBuild : version.CurrentVersion;
        // make sure it is semantic version while version string has 3 '.'
        if (currentVersion.Count(it => it == '.') == 3)
        {
            var lastIndex = currentVersion.LastIndexOf(".", StringComparison.Ordinal);
            currentVersion = currentVersion.Remove(lastIndex, 1).Insert(lastIndex, "-");
        }

        return currentVersion;
    }

    /// <summary>
    /// Determines which Version URL file we need to check for text containing semantic version
    /// </summary>
    /// <returns>The version url.</returns>
    private static string? GetVersionUrl()
    {
        if (AppDeviceIdiom.IsWindows)
        {
            return $"https://{VersionServer}/{VersionWindowsFile}";
        }
        if (AppDeviceIdiom.IsAndroid)
        {
            return $"https://{VersionServer}/{VersionAndroidFile}";
        }
        // Apple devices always read the enterprise file; the app store file is not selected here.
        if (AppDeviceIdiom.IsApple)
        {
            return $"https://{VersionServer}/{VersionIosEnterpriseFile}";
        }
        // Null on unknown platforms makes GetNewVersionAsync return no update.
        return null;
    }

    /// <summary>
    /// Gets the update URL.
    /// </summary>
    /// <returns>The update URL.</returns>
    private static string? GetUpdateUrl()
    {
        if (AppDeviceIdiom.IsWindows)
        {
            return UpdateWindowsUrl;
        }
        if (AppDeviceIdiom.IsAndroid)
        {
            return "https://play.google.com/store/apps/details?id=<ANDROID_PACKAGE_ID>";
        }
        if (AppDeviceIdiom.IsApple)
        {
            return UpdateIosEnterpriseUrl;
        }
        return null;
    }

    /// <summary>
    /// Shows the update message.
    /// </summary>
    /// <param name="version">The version.</param>
    /// <param name="ct">The cancellation token.</param>
    private async Task ShowUpdateMessageAsync(string version, CancellationToken ct)
    {
        var url = GetUpdateUrl();
        var p = new MessageViewModel.Parameter
        {
            MessageText = string.Format(AppResources.PleaseUpdateZenviVanToTheLatestVersion, version),
            MessageTitle = AppResources.ApplicationUpdateRequired,
            HasConfirmButton = !string.IsNullOrWhiteSpace(url) && !AppDeviceIdiom.IsWindows, // Disable on Windows until we have a non-Store installer URL
            IsConfirmButtonDestructiveStyle = false,
            ConfirmationButtonText = AppResources.Update,
            DismissButtonText = AppResources.Close,
        };

        var vm = await navigator.NavigateMessage(p, ViewPresenterOptionsProvider.GetOptions(), ct);
        // A null view model means the message was not shown, so there is no result to wait for.
        if (vm is null)
        {
            return;
        }

        var result = await vm.Result; // true: confirmed; false: closed
        if (!result)
        {
            return;
        }

        if (url is not null)
        {
            try
            {
                var uri = new Uri(url);
                // The browser is opened on the main thread; a bad link or launch failure is logged
                // and tracked, not thrown.
                await mainThread.InvokeOnMainThreadAsync(() => Browser.Default.OpenAsync(uri, BrowserLaunchMode.External));
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to open external browser");
                CrashHelper.TrackError(ex);
            }
        }
    }
}
