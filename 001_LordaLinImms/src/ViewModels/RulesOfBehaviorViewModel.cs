/*
 * Works out where the rules-of-behavior document lives, starting from the current session's server
 * URI, and records that the rules were shown once the user closes them. Initialize must run before
 * RulesFileUri is read. If either URI check fails, both RulesFileUri and TrustedServerUri stay
 * null. Closing sets the profile flag first, then logs an analytics event, and then asks the
 * navigator to close this view model.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Rules of behavior to display after login
/// </summary>
public partial class RulesOfBehaviorViewModel : ViewModelWithBackStack<ViewModelBackStackParameter>
{
#region Properties

    /// <summary>
    /// The trusted server URI currently used for relative resources.
    /// </summary>
    public Uri? TrustedServerUri { get; private set; }

    /// <summary>
    /// Backs the generated RulesFileUri property, which only Initialize assigns.
    /// </summary>
    [Reactive]
    private Uri? rulesFileUri;

#endregion Properties

#region Commands

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

#endregion Commands

#region Constructors

    /// <summary>
    /// Constructor for RulesOfBehaviorViewModel
    /// </summary>
    public RulesOfBehaviorViewModel(IViewModelNavigator navigator, IHasUserSession hasUserSession, IAnalyticsManager analyticsManager)
        : base(navigator)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

        CloseCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoCloseAsync));
    }

    /// <summary>
    /// Initialize the view model
    /// Called from the view code-behind
    /// </summary>
    /// <returns>The awaitable task</returns>
    public override Task Initialize(CancellationToken ct = default)
    {
        // The rules URI is built from the server URI the first check yields, so the second check
        // runs only after the first succeeds. The failure reasons from both checks are discarded.
        if (TrustedServerUriPolicy.TryCreateServerUri(
                hasUserSession.UserSession.Uri,
                BranchBehaviors.AllowExplicitDevelopmentHttpServerUris,
                out var serverUri,
                out _) &&
            TrustedServerUriPolicy.TryCreateRulesOfBehaviorUri(
                serverUri,
                BranchBehaviors.AllowExplicitDevelopmentHttpServerUris,
                out var rulesUri,
                out _))
        {
            // Both are assigned together, so a non-null RulesFileUri implies TrustedServerUri is
            // set too.
            TrustedServerUri = serverUri;
            RulesFileUri = rulesUri;
        }

        return Task.CompletedTask;
    }

    private async Task DoCloseAsync(CancellationToken ct = default)
    {
        // The flag is set before the awaited analytics and navigation calls, so it is recorded
        // even if those calls later fail.
        hasUserSession.UserProfile.HasDisplayedRulesOfBehavior = true;

        await analyticsManager.Add(GetType(), "CloseRulesOfBehavior", nameof(DoCloseAsync));

        // Closes with a null result, since this screen hands nothing back.
        await Navigator.Close(this, null, ct);
    }

#endregion Constructors

#region Dependencies

    private readonly IHasUserSession hasUserSession;
    private readonly IAnalyticsManager analyticsManager;

#endregion Dependencies
}
