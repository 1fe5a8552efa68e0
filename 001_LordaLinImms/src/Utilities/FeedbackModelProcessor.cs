/*
 * Builds a plain-text diagnostic report for a feedback model and then hands the model on for
 * creation. Process first drops non-user-initiated feedback when the session's server host matches
 * none of the known domain patterns. Otherwise it runs UpdateModelAsync inside the data action
 * executor, which supplies the data context, and only after that finishes does it call
 * CreateFeedback with the enriched model. UpdateModelAsync overwrites the model's Name and
 * Description and appends up to two log file entries to LogFiles. It draws on the user session,
 * local settings, the server update queue, device info, permissions and database queries.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using Google.Protobuf.WellKnownTypes;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.DataLoader;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Processes and enriches feedback model information prior to submission.
/// </summary>
/// <remarks>FeedbackModelProcessor prepares feedback models by updating their names, descriptions, and metadata
/// with system, user, and environment-specific information. This includes device details, user session
/// metadata, sync status, and relevant log files. The processor ensures that feedback is enriched with
/// diagnostic context before it is submitted or persisted, improving the usefulness of support and
/// troubleshooting workflows.</remarks>
public partial class FeedbackModelProcessor(IFeedbackActionManager feedbackActionManager,
    LordaLin.Imms.Data.IDataActionExecutor dataActionExecutor,
    ILogFileProvider logFileProvider,
    ILocalSettingManager localSettingManager,
    IServerUpdateQueueService serverUpdateQueueService,
    IPermissions permissions,
    INetworkManager networkManager,
    IHasUserSession hasUserSession) : IFeedbackModelProcessor
{
    /// <summary>
    /// Upper bound on Name, counting the "..." suffix added on truncation. For example, a
    /// 100-character name becomes its first 77 characters plus "...", which is exactly 80.
    /// </summary>
    private const int NameMaxLength = 80;

    /// <summary>
    /// Each primary-constructor argument is null-checked as it is captured, so a missing dependency
    /// throws ArgumentNullException when the processor is constructed rather than on first use.
    /// </summary>
    private readonly IFeedbackActionManager feedbackActionManager = feedbackActionManager ?? throw new ArgumentNullException(nameof(feedbackActionManager));
    private readonly ILogFileProvider logFileProvider = logFileProvider ?? throw new ArgumentNullException(nameof(logFileProvider));
    private readonly LordaLin.Imms.Data.IDataActionExecutor dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
    private readonly ILocalSettingManager localSettingManager = localSettingManager ?? throw new ArgumentNullException(nameof(localSettingManager));
    private readonly IServerUpdateQueueService serverUpdateQueueService = serverUpdateQueueService ?? throw new ArgumentNullException(nameof(serverUpdateQueueService));
    private readonly IPermissions permissions = permissions ?? throw new ArgumentNullException(nameof(permissions));
    private readonly INetworkManager networkManager = networkManager ?? throw new ArgumentNullException(nameof(networkManager));
    private readonly IHasUserSession hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));

    /// <summary>
    /// Processes a feedback model asynchronously, optionally reporting progress.
    /// </summary>
    /// <remarks>This method update and create feedback information in the model,</remarks>
    /// <param name="model">The feedback model to be processed. Must not be null.</param>
    /// <param name="progressContext">An optional context used to report and observe progress during processing. May be null if progress reporting
    /// is not required.</param>
    /// <param name="ct">A cancellation token that can be used to cancel the processing operation.</param>
    /// <returns>A task that represents the asynchronous processing operation.</returns>
    public async Task Process(FeedbackModel model, ProgressContext progressContext, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(model, nameof(model));

        // When the feedback is not user-initiated and the server is outside the known domains, the
        // method returns without touching the model and no feedback is created.
        if (!ShouldCreateNonUserInitiatedFeedback(model.UserInitiatedFeedback))
        {
            return;
        }

        // The view model's token takes precedence. The caller's ct is used only when
        // progressContext or its ViewModel is null, which leaves the null-conditional chain
        // without a value.
        var cancellationToken = progressContext?.ViewModel?.GetCancellationToken() ?? ct;

        // The lambda's ct parameter shadows the method argument and is whatever token the executor
        // passes in. UpdateModelAsync therefore observes that token, not necessarily the caller's.
        await dataActionExecutor.Run((LordaLin.Imms.Data.DataContext dc, CancellationToken ct) =>
        {
            return UpdateModelAsync(dc, model, progressContext, ct);
        }, cancellationToken);

        // This call runs only after the model update has completed, so CreateFeedback sees the new
        // Name, Description and log files.
        await feedbackActionManager.CreateFeedback(model, progressContext, cancellationToken);
    }

    /// <summary>
    /// Determines whether non-user-initiated feedback should be created based on the request type and the server domain.
    /// Always creates user-initiated feedback; otherwise, only creates it when the session host matches one of the known domains.
    /// </summary>
    private bool ShouldCreateNonUserInitiatedFeedback(bool userInitiated)
    {
        // User-initiated feedback passes regardless of which server the session points at.
        if (userInitiated)
        {
            return true;
        }

        var serverUri = hasUserSession.UserSession.Uri;

        // Each domain pattern is tested against the host part only, so the scheme, port and path
        // of the session URI play no role.
        return AppConstants.LordaLinDomains.Any(it => it.IsMatch(serverUri.Host));
    }

    private async Task UpdateModelAsync(LordaLin.Imms.Data.DataContext dc, FeedbackModel model, ProgressContext? progressContext, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var deviceInfo = App.Essentials.Get<IDeviceInfo>();
        // Tab, carriage return and line feed each become one space, so "\r\n" turns into two
        // spaces. For example, platform Android with comments "App\tcrash" gives "Android - App
        // crash".
        model.Name = $"{deviceInfo.Platform} - {FeedbackModelCommentsRegex().Replace(model.Comments, " ")}";

        if (model.Name.Length > NameMaxLength)
        {
            // Keeps the first 77 characters and appends "...", so the result is exactly
            // NameMaxLength long.
            model.Name = model.Name[..(NameMaxLength - 3)] + "...";
        }

        ct.ThrowIfCancellationRequested();

        var userSession = hasUserSession.UserSession;
        // The user is looked up through the executor rather than the dc passed in. A null result
        // writes "User not found" and skips every user-dependent line below.
        var user = await LordaLin.Imms.Data.Queries.UserQueries.GetUserForSyncIdAsync(dataActionExecutor, userSession.UserId, ct);
        var dataLoaderType = userSession.DataLoaderType;
        var authenticationProviderName = await GetAuthenticationProviderNameAsync(dc, ct);

        string serverUriString = userSession.Uri.ToString();

        serverUriString = serverUriString.EndsWith("/")
            ? serverUriString[..^1]
            : serverUriString;

        // A space is inserted before every capital letter that does not start a word. For example,
        // "ByAssignment" becomes "By Assignment" and "ProductionCell" becomes "Production Cell".
        var preloadTypeDescription = DataLoadOptionTypeRegex().Replace(dataLoaderType.ToString(), " $1");
        var assemblyName = typeof(App).Assembly.GetName();
        var lastSync = await localSettingManager.GetLastSync(dc, ct);
        // A null network name is replaced by the not-available resource string, so the WiFi line
        // always has a value.
        var networkName = await networkManager.GetNetworkName(ct) ?? AppResources.NotAvailableInternal;

        ct.ThrowIfCancellationRequested();

        var sb = new StringBuilder();

        // The creation date uses local time in a 24-hour invariant format, followed by a blank
        // separator line.
        sb.AppendLine($"Feedback Creation Date: {DateTime.Now.ToString("MM/dd/yy HH:mm", CultureInfo.InvariantCulture)}").AppendLine(string.Empty);

        if (user == null)
        {
            sb.AppendLine("User not found");
        }

        sb.AppendLine($"Application Version: {assemblyName.Version}");
        sb.AppendLine($"Device: Manufacturer - {deviceInfo.Manufacturer}, Name - {deviceInfo.Name}, Model - {deviceInfo.Model} ({deviceInfo.Idiom})");

        // Only Apple devices get a resolved marketing model name in addition to the raw model
        // identifier.
        if (AppDeviceIdiom.IsApple)
        {
            sb.AppendLine($"Model Name: {IosModelResolver.ResolveDeviceModel(deviceInfo.Model)}");
        }

        // Windows reports the runtime OS version string, its bitness and the process memory. Other
        // platforms report the platform, version and device type from device info.
        if (AppDeviceIdiom.IsWindows)
        {
            sb.Append("Operating System: ").Append(Environment.OSVersion.VersionString)
                .Append(" (").Append(Environment.Is64BitOperatingSystem ? "64" : "32").Append("-bit)").AppendLine();

            // Private bytes are divided by 2^30 to give GiB. For example, 536870912 bytes becomes
            // 0.5, formatted "N2" in the current culture as "0.50 GB".
            var memoryUsage = System.Diagnostics.Process.GetCurrentProcess().PrivateMemorySize64 / Math.Pow(2, 30);
            var memoryUsageString = $"{memoryUsage.ToString("N2")} GB";

            sb.AppendLine($"Memory Used By Application: {memoryUsageString}");
        }
        else
        {
            sb.AppendLine($"Operating System: {deviceInfo.Platform} {deviceInfo.VersionString} ({deviceInfo.DeviceType})");
        }

        sb.AppendLine($"Server Version: {userSession.ServerVersionData?.Version ?? AppResources.UnknownInternal}");
        // A missing ServerVersionData or LastUpdate falls back to the unknown resource string
        // instead of throwing.
        sb.AppendLine($"Server Version Last Update: {userSession.ServerVersionData?.LastUpdate?.ToString(CultureInfo.InvariantCulture) ?? AppResources.UnknownInternal}");
        sb.AppendLine($"Server Url: {serverUriString}");
        sb.AppendLine($"Authentication Scheme: {userSession.AuthScheme}");

        if (!string.IsNullOrWhiteSpace(authenticationProviderName))
        {
            sb.AppendLine($"Authentication Provider: {authenticationProviderName}");
        }

        sb.AppendLine($"User Id: {userSession.UserId}");
        sb.AppendLine($"Account Url: {serverUriString}/#:AdminUser;filterId=true;selectId={userSession.UserId}");
        // These dates use the current culture and a 12-hour clock, unlike the invariant 24-hour
        // creation date above. A null value prints the not-available string.
        sb.AppendLine($"Initial User Login: {userSession.InitialUserLoginDateTime?.ToString("MM/dd/yy hh:mm tt") ?? AppResources.NotAvailableInternal}");
        sb.AppendLine($"Last Sync: {lastSync?.ToString("MM/dd/yy hh:mm tt") ?? AppResources.NotAvailableInternal}");

        // The same instant is used for both the device and the user-profile zones, so their
        // daylight-saving state and offsets are directly comparable.
        var now = DateTimeOffset.UtcNow;
        var tz = TimeZoneInfo.Local;
        var tzName = tz.IsDaylightSavingTime(now) ? tz.DaylightName : tz.StandardName;
        var offset = now.ToOffset(tz.GetUtcOffset(now)).Offset;
        // The "hh\:mm" TimeSpan format drops the sign, so it is added by hand. An offset of -05:00
        // prints "UTC-05:00", and a zero offset prints "UTC+00:00".
        var sign = offset < TimeSpan.Zero ? "-" : "+";
        var offsetFormatted = $"{sign}{offset:hh\\:mm}";

        sb.AppendLine($"Device Time Zone: {tzName} (UTC{offsetFormatted})");

        if (!string.IsNullOrWhiteSpace(user?.TimeZone))
        {
            try
            {
                // An unknown or invalid zone id throws here. The catch writes the raw id and logs
                // the exception as ignored, so the report continues.
                var userTz = TimeZoneInfo.FindSystemTimeZoneById(user.TimeZone);
                var userTzName = userTz.IsDaylightSavingTime(now) ? userTz.DaylightName : userTz.StandardName;
                var userOffset = now.ToOffset(userTz.GetUtcOffset(now)).Offset;
                var userSign = userOffset < TimeSpan.Zero ? "-" : "+";
                var userOffsetFormatted = $"{userSign}{userOffset:hh\\:mm}";

                sb.AppendLine($"User Profile Time Zone: {userTzName} (UTC{userOffsetFormatted})");
            }
            catch (Exception e)
            {
                sb.AppendLine($"User Profile Time Zone: {user.TimeZone}");
                ExceptionHandler.OnIgnoredException(e);
            }
        }

        sb.AppendLine($"Preload Type: {preloadTypeDescription}");

        // Only the ByAssignment loader reports system elements. The switch below still takes its
        // default branch for ByAssignment.
        if (dataLoaderType == DataLoaderType.ByAssignment && user != null)
        {
            // The system elements line is written only when the user record is found.
            var preloadSystemElementsDescription = user.MobileSustainmentHasAllSystemElements() ? AppResources.YesInternal : AppResources.NoInternal;

            sb.AppendLine($"Preload System Elements: {preloadSystemElementsDescription}");
        }

        ct.ThrowIfCancellationRequested();

        // Contract loaders list preloaded contracts, and ProductionCell loaders list contracts
        // plus cell assignments. Every other loader type writes the sub type and the
        // download-all-devices setting, and only when the user was found.
        switch (dataLoaderType)
        {
            case DataLoaderType.Contract:
                await EmitPreloadedContractInfoIfNeededAsync(dc, sb, ct);
                break;

            case DataLoaderType.ProductionCell:
                await EmitProductionCellAssignmentsIfNeededAsync(dc, user, sb, ct);
                break;

            default:
                if (user != null)
                {
                    var subLoaderType = user.MobileSustainmentAllWork() ? AppResources.AllWorkInternal : AppResources.MyWorkInternal;

                    sb.AppendLine($"Preload Sub Type: {subLoaderType}");

                    var downloadAllDevicesModeDescription = hasUserSession.GetShouldDownloadAllDevicesEnabled() ? AppResources.EnabledInternal : AppResources.DisabledInternal;

                    sb.AppendLine($"Download All Devices Setting is: {downloadAllDevicesModeDescription}");
                }

                break;
        }

        sb.AppendLine($"Update Queue State: {serverUpdateQueueService.State}");
        sb.AppendLine($"Update Queue Pending Jobs Count: {serverUpdateQueueService.PendingJobsCount}");
        sb.AppendLine($"Update Queue Blocked: {serverUpdateQueueService.IsQueueBlocked}");

        // Queued and running jobs are merged, and Distinct removes entries that the job type's
        // equality treats as the same.
        var jobs = serverUpdateQueueService.QueuedJobs.Concat(serverUpdateQueueService.RunningJobs).Distinct().ToList();

        if (jobs.Count > 0)
        {
            sb.AppendLine("Update Queue Job Types:");
            // Jobs with a blank Type are ignored. The rest are grouped by Type, one tab-indented
            // line per type. For example, three jobs of type X give "\tX (3)".
            sb.AppendLine(string.Join(Environment.NewLine, jobs.Where(it => !string.IsNullOrWhiteSpace(it.Type)).GroupBy(it => it.Type, (type, jobs) => $"{ "\t" }{ type } ({ jobs.Count() })").ToList()));
        }

        sb.AppendLine(hasUserSession.IsBackdatingEnabled() ? "Backdating: Enabled" : "Backdating: Disabled");
        // A missing instance setting counts as disabled.
        sb.AppendLine(await IsServerConfiguredForGeolocationReportingAsync(dc, ct) ? "Server Geolocation: Enabled" : "Server Geolocation: Disabled");

        // Permissions are queried only off Windows. Apple adds the photo permissions and Android
        // adds the storage permissions.
        if (!AppDeviceIdiom.IsWindows)
        {
            // A failed status check yields an empty string, so the line reads "Camera: " instead
            // of aborting the report.
            sb.AppendLine($"{nameof(Permissions.Camera)}: {await FormatStatusAsync<Permissions.Camera>()}");
            sb.AppendLine($"{nameof(Permissions.LocationAlways)}: {await FormatStatusAsync<Permissions.LocationAlways>()}");
            sb.AppendLine($"{nameof(Permissions.LocationWhenInUse)}: {await FormatStatusAsync<Permissions.LocationWhenInUse>()}");
            sb.AppendLine($"{nameof(Permissions.Microphone)}: {await FormatStatusAsync<Permissions.Microphone>()}");

            if (AppDeviceIdiom.IsApple)
            {
                sb.AppendLine($"{nameof(Permissions.Photos)}: {await FormatStatusAsync<Permissions.Photos>()}");
                sb.AppendLine($"{nameof(Permissions.PhotosAddOnly)}: {await FormatStatusAsync<Permissions.PhotosAddOnly>()}");
            }
            else if (AppDeviceIdiom.IsAndroid)
            {
                sb.AppendLine($"{nameof(Permissions.StorageRead)}: {await FormatStatusAsync<Permissions.StorageRead>()}");
                sb.AppendLine($"{nameof(Permissions.StorageWrite)}: {await FormatStatusAsync<Permissions.StorageWrite>()}");
            }
        }

        sb.AppendLine($"WiFi Network: {networkName}");

        sb.AppendLine();

        ct.ThrowIfCancellationRequested();

        // The count assumes the current session is among the profile's sessions. The loop then
        // lists every session whose Id differs from the current one, each followed by a blank
        // line.
        if (hasUserSession.UserProfile.Sessions.Count() > 1)
        {
            sb.AppendLine($"Other Sessions: {hasUserSession.UserProfile.Sessions.Count() - 1}");

            foreach (var session in hasUserSession.UserProfile.Sessions.Where(it => it.Id != userSession.Id))
            {
                sb.AppendLine($"Session Name: {session.Name}");
                sb.AppendLine($"Session Uri: {session.Uri.ToString()}");
                sb.AppendLine();
            }
        }

        // The comments are appended unchanged, keeping the tabs and line breaks that were
        // flattened for Name.
        sb.Append(model.Comments);

        model.Description = sb.ToString();

        ct.ThrowIfCancellationRequested();

        var files = model.LogFiles;

        // Log entries are added to the model's existing list rather than replacing it, so any
        // files already attached stay.
        files.AddRange(await GetLogFilesAsync(ct));
    }

    private async Task<List<FileMetaData>> GetLogFilesAsync(CancellationToken ct)
    {
        var files = new List<FileMetaData>();

        // Log files are visited newest first by LastWriteTime. An entry whose metadata comes back
        // null is skipped and does not count. For example, if the newest yields null, the next two
        // successful ones are returned.
        foreach(var entry in logFileProvider.GetLogFiles().OrderByDescending(it => it.LastWriteTime).Select(it => it.ToString()))
        {
            var file = await logFileProvider.GenerateFileMetaDataAsync(entry, ct);

            if(file == null)
            {
                continue;
            }

            files.Add(file);

            // Collection stops after two successful entries, capping how many logs one feedback
            // carries.
            if (files.Count == 2)
            {
                break;
            }
        }

        return files;
    }

    /// <summary>
    /// Matches the provider by SyncId against the session's provider id. With no match,
    /// FirstOrDefaultAsync gives null and the Authentication Provider line is omitted.
    /// </summary>
    private Task<string> GetAuthenticationProviderNameAsync(LordaLin.Imms.Data.DataContext dc, CancellationToken ct)
    {
        return dc.Set<AuthenticationProvider>()
            .Where(it => it.SyncId == hasUserSession.UserSession.AuthenticationProviderId)
            .Select(it => it.Name)
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// Emits preloaded contract information into the feedback model when the user-session
    /// data loader type is <see cref="DataLoaderType.Contract"/> and contracts were configured for preloading.
    /// </summary>
    private async Task EmitPreloadedContractInfoIfNeededAsync(DbContext dc, StringBuilder sb, CancellationToken ct)
    {
        var contractStoreModels = hasUserSession.UserSession.GetDataLoaderTypeLoadModels();

        // With no load models, nothing is written, not even the header.
        if (contractStoreModels.Count == 0)
        {
            return;
        }

        await EmitContractSynchronizationInformationAsync(dc, sb, "Preloaded Contracts: ", contractStoreModels, ct);
    }

    /// <summary>
    /// Emits contract synchronization information into the feedback model. This captures which contracts
    /// were configured for data preloading and their last synchronization times, making it
    /// possible to diagnose data-sync issues in feedback reports and server logs.
    /// </summary>
    private static async Task EmitContractSynchronizationInformationAsync(DbContext dc, StringBuilder sb, string headerText, ICollection<ContractStoreModel> contractStoreModels, CancellationToken ct)
    {
        // The ids are gathered into a set so the query can filter with Contains.
        var contractSyncIds = contractStoreModels.Select(it => it.ContractSyncId).ToImmutableHashSet();

        // Only local contracts with a SyncId in the set and a non-blank name are included. Ids
        // without such a contract are silently left out.
        var contracts = await dc.Set<Contract>()
            .Where(it => it.SyncId.HasValue && contractSyncIds.Contains(it.SyncId.Value) && !string.IsNullOrWhiteSpace(it.Name))
            .Select(it => new { SyncId = it.SyncId.Value, it.Name })
            .ToListAsync(ct);

        // When no contract qualifies, the header and the None text share a single line.
        if (contracts.Count == 0)
        {
            sb.AppendLine($"{headerText}{AppResources.None}");

            return;
        }

        sb.AppendLine(headerText);

        foreach (var contract in contracts)
        {
            // The date comes from the first store model with a matching id. A missing date prints
            // the unknown resource string instead.
            var lastSyncDate = contractStoreModels.FirstOrDefault(it => it.ContractSyncId == contract.SyncId)?.LastSynchronizationDate;

            if (lastSyncDate.HasValue)
            {
                // Uses the current culture and a 12-hour clock, matching the Last Sync line.
                sb.AppendLine($"Contract: { contract.Name } ({lastSyncDate.Value.ToString("MM/dd/yy hh:mm tt")})");
            }
            else
            {
                sb.AppendLine($"Contract: { contract.Name } ({ AppResources.UnknownInternal })");
            }
        }
    }

    /// <summary>
    /// Emits production cell assignment information into the feedback model when the user-session
    /// data loader type is <see cref="DataLoaderType.ProductionCell"/>.
    /// </summary>
    private async Task EmitProductionCellAssignmentsIfNeededAsync(DbContext dc, User? user, StringBuilder sb, CancellationToken ct)
    {
        // Contract sync information is written only when the session has load models. The list is
        // fetched again for the call itself.
        if (hasUserSession.UserSession.GetDataLoaderTypeLoadModels().Count > 0)
        {
            await EmitContractSynchronizationInformationAsync(dc, sb, "Production Cell Contracts Synchronized:", hasUserSession.UserSession.GetDataLoaderTypeLoadModels(), ct);
        }

        if (user == null)
        {
            return;
        }
            
        // Walks from the user's cell assignments to each cell and then to its line. Collecting
        // into a hash set collapses duplicate cell and line name pairs, because anonymous types
        // compare by value.
        var records = await dc.Set<ProductionCellPerson>().Where(it => it.AssigneeId == user.Id)
            .Join(dc.Set<ProductionCell>(), it => it.ProductionCellId, it => it.Id, (_, pc) => pc)
            .Join(dc.Set<ProductionLine>(), it => it.ProductionLineId, it => it.Id, (pc, pl) => new { ProductionCellName = pc.Name, ProductionLineName = pl.Name })
            .ToHashSetAsync(ct);
            
        // The header is written even when the user has no assignments, which leaves an empty list
        // under it.
        sb.AppendLine("Production Cells:");

        foreach (var record in records.OrderBy(record => record.ProductionCellName))
        {
            sb.AppendLine($"Production Cell: {record.ProductionCellName}, Production Line: {record.ProductionLineName}");
        }
    }

    private static async Task<bool> IsServerConfiguredForGeolocationReportingAsync(DbContext dc, CancellationToken ct)
    {
        var instanceSetting = await LordaLin.Imms.Data.Queries.InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);
        // No instance setting, or one whose AllowGeolocation is null, is reported as disabled.
        return instanceSetting?.AllowGeolocation ?? false;
    }

    private async Task<string> FormatStatusAsync<TPermission>() where TPermission : Permissions.BasePermission, new()
    {
        try
        {
            // Any exception from the permission check is logged as ignored and turned into an
            // empty string, so one failing permission does not stop the report.
            PermissionStatus status = await permissions.CheckStatusAsync<TPermission>();

            return status.ToString();
        }
        catch(Exception e)
        {
            ExceptionHandler.OnIgnoredException(e);

            return string.Empty;
        }
    }

    /// <summary>
    /// Regular expression pattern that matches tab, newline and carriage return characters.
    /// </summary>
    /// <remarks>This pattern can be used to detect or split text by line breaks. It matches both Unix-style
    /// (\n) and Windows-style (\r\n) newlines as well as tabs. Use this pattern with regular expression APIs to identify all line break
    /// characters in a string.</remarks>
    [GeneratedRegex(@"\t|\n|\r")]
    private static partial Regex FeedbackModelCommentsRegex();

    /// <summary>
    /// \B[A-Z] matches an uppercase letter that is not at the start of a word, and the " $1"
    /// replacement puts a space before it.
    /// </summary>
    [GeneratedRegex(@"(\B[A-Z])")]
    private static partial Regex DataLoadOptionTypeRegex();
}
