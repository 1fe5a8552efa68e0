/*
 * Base for full-screen detail view models that keep a back stack. The hide button is shown only
 * when there is nothing to go back to, and it is recomputed when the view appears and on every
 * side bar change event. HideSidebarCommand hides the side bar, closes this view model through the
 * navigator and then clears the selection, in that order. The event bus subscription lasts only
 * while activated.
 */
using System.Reactive;
using System.Reactive.Disposables;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseDetailsFullScreenViewModel<TParameter> : ViewModelWithBackStack<TParameter>, IFullScreenDetailsViewModel
        where TParameter: IHasViewModelBackStack
{
    #region Properties

    private readonly IViewModelNavigator navigator;
    protected readonly IEventBus         EventBus;

    [Reactive]
    public partial bool IsHideButtonVisible { get; set; }

    [Reactive]
    public partial bool IsTitleCopyable { get; set; }

    public ReactiveCommand<Unit, Unit> HideSidebarCommand { get; }

    #endregion

    protected BaseDetailsFullScreenViewModel ( IViewModelNavigator navigator, IEventBus eventBus ) : base ( navigator )
    {
        this.navigator = navigator ?? throw new ArgumentNullException ( nameof ( navigator ) );
        EventBus       = eventBus ?? throw new ArgumentNullException ( nameof ( eventBus ) );

        HideSidebarCommand = ReactiveCommand.CreateFromTask ( HideSidebarAsync );
    }


    protected override void OnViewAppearing ( ViewStateFlags flags )
    {
        base.OnViewAppearing ( flags );
        // With a back stack the back action is available, so the hide button is hidden.
        IsHideButtonVisible = !CanGoBack;
    }

    protected override void OnActivated ( System.Reactive.Disposables.CompositeDisposable disposables )
    {
        base.OnActivated ( disposables );
        EventBus.Subscribe ( this ).DisposeWith ( disposables );
    }


    #region Commands

    private async Task HideSidebarAsync ( CancellationToken ct = default )
    {
        // The side bar is hidden before the close, and the selection is cleared only after the
        // close has completed.
        await EventBus.Post ( new DisplaySideBarEvent ( false ) );
        await navigator.Close ( this, ct: ct );
        await EventBus.Post ( new ClearSelectionEvent () );
    }

    /// <summary>
    /// The attribute asks for main-thread delivery, since the handler sets a reactive property.
    /// </summary>
    [Subscribe ( EventHandlerType.MainThread )]
    private void OnDisplaySideBar ( MainViewSideBarChangedEvent @event ) { IsHideButtonVisible = !CanGoBack; }

    #endregion
}
