/*
 * Decides whether the app should pull the device's location and switches the location service on
 * or off accordingly. It first reads the instance settings through a data action to see whether
 * geolocation is allowed. It then walks the platform permission prompts for when-in-use and always
 * access. Refusals are recorded in the user session; on Android they let later runs skip
 * prompting, and a disclosure message precedes each system prompt. Permission requests are
 * marshalled to the main thread.
 */
using Microsoft.Maui.ApplicationModel;
using DeniedPermissionType = LordaLin.Imms.Models.DeniedPermissionType;

namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// Coordinate user geo-location reporting and pull preferences with platform permission flows.
    /// </summary>
    public sealed class UserLocationManager : IUserLocationManager
    {
        #region Construction and Destruction

        public UserLocationManager(
            IDataActionExecutor dataActionExecutor,
            IHasUserSession hasUserSession,
            IPermissions permissions,
            IMainThread mainThread,
            IMessagePresenter messagePresenter,
            IUserLocationService userLocationService)
        {
            this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
            this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
            this.permissions = permissions ?? throw new ArgumentNullException(nameof(permissions));
            this.mainThread = mainThread ?? throw new ArgumentNullException(nameof(mainThread));
            this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
            this.userLocationService = userLocationService ?? throw new ArgumentNullException(nameof(userLocationService));
            logger = Diagnostics.Logging.GetLogger<UserLocationManager>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each call recomputes the decision and may show prompts; on Android a refusal stored by
        /// an earlier call makes this return false without any UI.
        /// </summary>
        public async Task UpdateUserLocationPull(CancellationToken ct = default)
        {
            userLocationService.EnableLocationPull(await IsLocationPullEnabled(ct));
        }

        #endregion

        #region Privates

        private readonly IDataActionExecutor dataActionExecutor;

        private readonly IHasUserSession hasUserSession;

        private readonly IPermissions permissions;

        private readonly IMainThread mainThread;

        private readonly IMessagePresenter messagePresenter;

        private readonly IUserLocationService userLocationService;

        private readonly ILogger logger;

        /// <summary>
        /// On Android both permissions must be granted for true, and the always request is skipped
        /// when when-in-use fails because &amp;&amp; short-circuits. On other platforms no
        /// disclosure or stored-refusal check is made. There a denied when-in-use gives false, but
        /// a denied always permission is only recorded and the result is still true.
        /// </summary>
        private async Task<bool> IsLocationPullEnabled(CancellationToken ct)
        {
            // When the server does not allow geolocation, no permission prompt is shown at all.
            if (!await IsServerConfiguredForGeolocationReportingAsync(ct))
            {
                return false;
            }

            if (AppDeviceIdiom.IsAndroid)
            {
                return await RequestLocationPermissionAsync<Permissions.LocationWhenInUse>(
                           DeniedPermissionType.LocationWhenInUse, ct) &&
                       await RequestLocationPermissionAsync<Permissions.LocationAlways>(
                           DeniedPermissionType.LocationAlways, ct);
            }

            if (await mainThread.InvokeOnMainThreadAsync(() => permissions.RequestAsync<Permissions.LocationWhenInUse>()) !=
                PermissionStatus.Granted)
            {
                logger.LogWarning("Geolocation access when in use permission denied");
                hasUserSession.SetUserDeniedPermission(DeniedPermissionType.LocationWhenInUse);
                return false;
            }
            if (await mainThread.InvokeOnMainThreadAsync(() => permissions.RequestAsync<Permissions.LocationAlways>()) !=
                PermissionStatus.Granted)
            {
                logger.LogWarning("Geolocation access always permission denied");
                hasUserSession.SetUserDeniedPermission(DeniedPermissionType.LocationAlways);
            }
            return true;
        }

        /// <summary>
        /// Order matters. A granted status wins even if a refusal was stored earlier. A stored
        /// refusal then suppresses both the disclosure and the system prompt. A false disclosure
        /// answer counts as a refusal and is stored, while a null answer falls through to the
        /// system request. Any non-Granted status from the system prompt is also stored as a
        /// refusal.
        /// </summary>
        private async Task<bool> RequestLocationPermissionAsync<TPermission>(
            DeniedPermissionType deniedPermissionType,
            CancellationToken ct)
            where TPermission: Permissions.BasePermission, new()
        {
            var status = await permissions.CheckStatusAsync<TPermission>();
            if (status == PermissionStatus.Granted)
            {
                return true;
            }
            if (hasUserSession.HasUserDeniedPermission(deniedPermissionType))
            {
                return false;
            }
            var disclosureResult = await DisplayDisclosureIfNeeded<TPermission>(status, ct);
            if (disclosureResult != null && !disclosureResult.Value)
            {
                LogPermissionDenied(deniedPermissionType);
                hasUserSession.SetUserDeniedPermission(deniedPermissionType);
                return false;
            }
            if (await mainThread.InvokeOnMainThreadAsync(() => permissions.RequestAsync<TPermission>()) != PermissionStatus.Granted)
            {
                LogPermissionDenied(deniedPermissionType);
                hasUserSession.SetUserDeniedPermission(deniedPermissionType);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the message text depends on the type; values other than the two location types
        /// share a generic warning.
        /// </summary>
        private void LogPermissionDenied(DeniedPermissionType deniedPermissionType)
        {
            switch (deniedPermissionType)
            {
                case DeniedPermissionType.LocationAlways:
                    logger.LogWarning("Geolocation access always permission denied");
                    break;
                case DeniedPermissionType.LocationWhenInUse:
                    logger.LogWarning("Geolocation access when in use permission denied");
                    break;
                default:
                    logger.LogWarning("Geolocation access permission denied");
                    break;
            }
        }

        /// <summary>
        /// A missing instance setting counts as geolocation not allowed.
        /// </summary>
        private Task<bool> IsServerConfiguredForGeolocationReportingAsync(CancellationToken ct)
        {
            return dataActionExecutor.Run(async (dc, ct) =>
            {
                var instanceSetting = await dc.GetInstanceSettingAsync(ct);
                return instanceSetting?.AllowGeolocation ?? false;
            }, ct);
        }

        /// <summary>
        /// Returns null when no answer is available: for a Granted status, or when the presenter
        /// returns no view model. Otherwise it waits for the user's choice on the disclosure
        /// statement shown with Continue and Close buttons.
        /// </summary>
        private async Task<bool?> DisplayDisclosureIfNeeded<TPermission>(PermissionStatus status, CancellationToken ct = default) where TPermission : Permissions.BasePermission, new()
        {
            if (status == PermissionStatus.Granted)
            {
                return null;
            }

            var messageViewModel = await messagePresenter.Present(
                AppResources.LocationDisclosureStatement,
                true,
                AppResources.Continue,
                AppResources.Close,
                ct: ct);
            if (messageViewModel == null)
            {
                return null;
            }
            return await messageViewModel.Result;

        }
        #endregion
    }
}
