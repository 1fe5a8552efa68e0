/*
 * Hosts an asset's confirmation details in a window with its own back stack. The first time its
 * view is created, it navigates to AssetConfirmationDetailsListViewModel, passing itself so the
 * list view can read Title and call CloseWindow. While the host is active it listens on the event
 * bus and closes itself when the shown asset is deleted locally.
 */
#nullable enable
using System.Reactive.Disposables;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public partial class AssetConfirmationDetailsViewModel : ViewModelWithBackStack<AssetConfirmationDetailsViewModel.Parameter>
{
    private readonly IEventBus eventBus;
    private long assetId;
    private bool initialized;

    [Reactive]
    private string title = null!;

    public AssetConfirmationDetailsViewModel(IViewModelNavigator navigator, IEventBus eventBus) : base(navigator)
    {
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long AssetId { get; set; }
        public string AssetName { get; set; } = null!;
    }

    public override void SetParameter(AssetConfirmationDetailsViewModel.Parameter parameter)
    {
        base.SetParameter(parameter);

        assetId = parameter.AssetId;

        Title = parameter.AssetName;
    }

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);

        // The guard keeps view re-creation from pushing a second list view; the flag is set as
        // soon as the navigation is started, not when it finishes.
        if (initialized)
        {
            return;
        }

        DisplayConfirmationDetailsAsync(DisposeToken).RunAndForget();
        initialized = true;
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        eventBus.Subscribe(this).DisposeWith(disposables);
    }

    public async Task CloseWindow()
    {
        // With a back stack, going back leaves this window open; without one, the whole window is
        // closed.
        if (CanGoBack)
        {
            GoBackCommand.InvokeCommand();
        }
        else
        {
            await Navigator.Close(this);
        }
    }

    private Task DisplayConfirmationDetailsAsync(CancellationToken ct)
    {
        return Navigator.Navigate<AssetConfirmationDetailsListViewModel, AssetConfirmationDetailsListViewModel.Parameter>(new AssetConfirmationDetailsListViewModel.Parameter()
        {
            AssetId = assetId,
            AssetConfirmationDetailsViewModel = this
        }, ct: ct);
    }

    [Subscribe]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        // The window closes only when the event contains a delete action and also names a local
        // action on the asset with this id.
        if (@event.UpdateActionData.ContainsActionType(UpdateActionType.Delete)
            && @event.UpdateActionData.ContainsActionData(UpdateActionObject.Asset, assetId, actionKind: UpdateActionKind.Local))
        {
            // Shown asset is deleted locally so the confirmation details window should be closed.
            Navigator.Close(this).RunAndForget();
        }
    }
}
