/*
 * Decides whether the current user must see the rules-of-behavior view and, if so, navigates to
 * it. The instance setting is read through the data action executor. The view is shown only when
 * that setting has a rules-of-behavior section that is enabled, the user profile says it has not
 * been displayed yet, and the view presenter holds no such view model already. The call is awaited
 * through to the navigation itself.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.Utilities;

public class RulesOfBehaviorManager
{
    private readonly IViewModelNavigator navigator;
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IHasUserSession hasUserSession;

    /// <summary>
    /// Each dependency is required, so a null argument throws ArgumentNullException here and not
    /// later inside DisplayIfRequiredAsync.
    /// </summary>
    public RulesOfBehaviorManager(
        IViewModelNavigator navigator,
        IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession)
    {
        this.navigator = navigator
            ?? throw new ArgumentNullException(nameof(navigator));
        this.dataActionExecutor = dataActionExecutor
            ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.hasUserSession = hasUserSession
            ?? throw new ArgumentNullException(nameof(hasUserSession));
    }

    public async Task DisplayIfRequiredAsync(
        CancellationToken ct = default)
    {
        var instanceSetting = await dataActionExecutor.Run<InstanceSetting>(
            (dataContext, ct2)
                => InstanceSettingQueries.GetInstanceSettingAsync(
                    dataContext, ct2),
            ct);

        // A missing instance setting, or one without a rules-of-behavior section, means there is
        // nothing to show.
        if (instanceSetting?.RulesOfBehaviorSetting == null)
            return;

        if (!instanceSetting.RulesOfBehaviorSetting.Enabled
            || hasUserSession.UserProfile.HasDisplayedRulesOfBehavior)
            return;

        // Just a safeguard. Should not happen.
        if (navigator.ViewPresenter.ViewModelStore
            .OfType<RulesOfBehaviorViewModel>().Any())
            return;

        // The current back stack is captured and passed as the navigation parameter, and the
        // presenter options are looked up by the "OnTop" key.
        await navigator.Navigate<
                RulesOfBehaviorViewModel,
                ViewModelBackStackParameter>(
            new ViewModelBackStackParameter
            {
                BackStack = navigator.GetBackStack()
            },
            ViewPresenterOptionsProvider.GetOptions("OnTop"),
            ct);
    }
}
