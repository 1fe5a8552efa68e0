/*
 * Shows a time zone offset model received through SetParameter and offers a single command. That
 * command records an analytics event and then closes the view through the navigator.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public sealed class TimeZoneOffsetViewModel : ViewModelWithBackStack<TimeZoneOffsetViewModel.Parameter>
{
    private readonly IAnalyticsManager analyticsManager;

    public TimeZoneOffsetViewModel(
        IViewModelNavigator navigator,
        IAnalyticsManager analyticsManager)
        : base(navigator)
    {
        // A null analytics manager fails at construction rather than when the close command runs.
        this.analyticsManager = analyticsManager ??
                                throw new ArgumentNullException(nameof(analyticsManager));

        // The command is built once in the constructor, so bindings always see the same instance.
        // FuncDecorator wraps the close method before it is handed to ReactiveCommand.
        CloseWindowCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoCloseWindowAsync));
    }

    public TimeZoneOffsetModel? Model { get; private set; }

    public ReactiveCommand<Unit, Unit> CloseWindowCommand { get; }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        Model = parameter.Model;
    }

    private async Task DoCloseWindowAsync(CancellationToken ct = default)
    {
        // The close waits for this Add call to finish, so if Add throws, the view stays open.
        await analyticsManager.Add(GetType(), "CloseLogonBannerView", nameof(DoCloseWindowAsync));

        await Navigator.Close(this, ct: ct);
    }

    #region Parameter

    public sealed class Parameter : ViewModelBackStackParameter
    {
        /// <summary>
        /// It is required but nullable, so callers must set it, even if only to null.
        /// </summary>
        public required TimeZoneOffsetModel? Model { get; set; }
    }

    #endregion
}
