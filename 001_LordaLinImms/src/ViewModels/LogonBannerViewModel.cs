/*
 * View model that holds two URIs for a logon banner view and closes itself through the navigator.
 * Both URIs stay null until SetParameter copies them from a Parameter object. CloseWindowCommand
 * first records an analytics entry, then closes this view model.
 */
using System.Reactive;
using ReactiveUI;
using System.Threading.Tasks;
using System.Threading;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace LordaLin.Imms.ViewModels;

/// <inheritdoc />
/// <summary>
/// View model showing logon banner
/// </summary>
public class LogonBannerViewModel
    : ViewModel, IViewModelWithParameter<LogonBannerViewModel.Parameter>
{
    private readonly IViewModelNavigator navigator;
    private readonly IAnalyticsManager analyticsManager;

    public Uri LogonBannerUri { get; private set; }
    public Uri TrustedServerUri { get; private set; }

    public ReactiveCommand<Unit, Unit> CloseWindowCommand { get; }

    public LogonBannerViewModel(
        IViewModelNavigator navigator,
        IAnalyticsManager analyticsManager)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.analyticsManager =
            analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        // The close handler runs through FuncDecorator.SynchronizedTaskNoWait before being wrapped
        // as a ReactiveCommand.
        CloseWindowCommand = ReactiveCommand.CreateFromTask(
            FuncDecorator.SynchronizedTaskNoWait(DoCloseWindowAsync));
    }

    /// <inheritdoc />
    public void SetParameter(Parameter parameter)
    {
        // A null parameter throws and leaves the previous URI values unchanged.
        if (parameter == null) throw new ArgumentNullException(nameof(parameter));

        // The parameter's ServerUri is exposed as TrustedServerUri.
        TrustedServerUri = parameter.ServerUri;
        LogonBannerUri = parameter.LogonBannerUri;
    }

    private async Task DoCloseWindowAsync(CancellationToken ct = default)
    {
        // The analytics entry is awaited first, so if Add throws, the view is not closed.
        await analyticsManager.Add(GetType(), "CloseLogonBannerView", nameof(DoCloseWindowAsync));
        await navigator.Close(this, ct: ct);
    }

    /// <summary>
    ///     Parameter used to show logon banner.
    /// </summary>
    public sealed class Parameter
    {
        /// <summary>
        /// These values are copied unchecked by SetParameter, so a null here stays null.
        /// </summary>
        public Uri ServerUri { get; set; }
        public Uri LogonBannerUri { get; set; }
    }
}
