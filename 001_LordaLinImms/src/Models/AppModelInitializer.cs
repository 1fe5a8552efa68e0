using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Services;

namespace LordaLin.Imms.Models {
    /*
     * Initializes the model once. Most of the long running work is done in a non-UI thread to minimize
     * the delay in displaying the splash screen. Note that any code here must not depend on the UI 
     * (because this takes place before the UI is displayed).
     */
    public sealed class AppModelInitializer : IAppInitializer {
        
        /// <summary>
        /// When true, the most recently active session of the chosen profile is reopened at
        /// startup.
        /// </summary>
        private const bool AutoLoadLastSession = true;
        
        private readonly AppModel appModel;
        private readonly IUserProfileManager profileManager; 
        private readonly IAuthenticationService authenticationService;
        private readonly INetworkStatusMonitor networkStatusMonitor;

        public AppModelInitializer(AppModel appModel, IUserProfileManager profileManager, IAuthenticationService authenticationService, INetworkStatusMonitor networkStatusMonitor) {
            this.appModel = appModel ?? throw new ArgumentNullException(nameof(appModel));
            this.profileManager = profileManager ?? throw new ArgumentNullException(nameof(profileManager));
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.networkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));
        }
        
        public Task Initialize(CancellationToken ct = default) {
            // Important to turn this into a task synchronously so that we don't
            // add any delay at all when the splash screen is being displayed.
            return Task.Run(async () => {
                    // Everything possible runs on a background thread to keep the UI thread free during startup.
                    this.profileManager.ReloadProfiles();
                    // With no profiles a new "Default" profile is created; with several, the one
                    // active most recently wins, and profiles never active sort last.
                    var userProfile = this.profileManager.Profiles.Count() switch
                                                  {
                                                      0 => this.profileManager.NewProfile("Default"),
                                                      1 => this.profileManager.Profiles.Single(),
                                                      _ => this.profileManager.Profiles.OrderByDescending(it => it.LastActive ?? DateTime.MinValue).First()
                                                  }; 
                                        
                    await this.appModel.ChangeUserProfileAsync(userProfile, ct);

                    // The network monitor is started after the profile is chosen and before a
                    // session is resumed.
                    await this.networkStatusMonitor.Start(ct);
                    
                    var session = userProfile.Sessions.OrderByDescending(it => it.LastActive ?? DateTime.MinValue).FirstOrDefault();

                    if (session != null) {
                        // Saved cookies are restored before the session opens, so the resume step
                        // can use the earlier authentication.
                        var token = await session.GetCookiesAsync();
                        this.authenticationService.SetCookies(session.Uri, token);
                        await this.appModel.ChangeUserSessionAsync(session, ct);
                    }       
                }, ct);
        }
    }
}
