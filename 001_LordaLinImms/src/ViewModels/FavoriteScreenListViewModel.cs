/*
 * Shows the user's favorite screens and lets them be opened, renamed, reordered and deleted.
 * FavoriteScreens is a working list filled from the favorite screen manager. Deletions and moves
 * change only this list until SaveChangesCommand passes it to the manager's Save, and
 * CancelCommand refills it from the manager. HasScreens reflects whether the list is non-empty: it
 * is set once in the constructor and, while the view is activated, after each collection change.
 * Every command also records an analytics event.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;
namespace LordaLin.Imms.ViewModels;

public sealed partial class FavoriteScreenListViewModel : BaseScreenListViewModel
{
    private readonly IFavoriteScreenManager favoriteScreenManager;
    private readonly IMessagePresenter messagePresenter;

    public static string Title => AppResources.FavoriteScreens;
    
    public ObservableCollection<BaseScreenParameter> FavoriteScreens { get; }

    /// <summary>
    /// Set by EnableEditing and cleared by saving or canceling. While it is true, SelectItem
    /// ignores selections.
    /// </summary>
    [Reactive]
    private bool isInEditMode;

    [Reactive]
    private bool hasScreens;
    
    public ReactiveCommand<Unit, Unit> EditCommand { get; }
    public ReactiveCommand<(BaseScreenParameter screen, string name), Unit> RenameScreenCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveChangesCommand { get; }
    public ReactiveCommand<BaseScreenParameter, Unit> DeleteItemCommand { get; }
    public ReactiveCommand<(int fromIndex, int toIndex), Unit> MoveItemCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    
    public FavoriteScreenListViewModel(IViewModelNavigator navigator, IFavoriteScreenManager favoriteScreenManager, IAnalyticsManager analyticsManager, IMessagePresenter messagePresenter) : base(navigator, analyticsManager)
    {
        this.favoriteScreenManager = favoriteScreenManager ?? throw new ArgumentNullException(nameof(favoriteScreenManager));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));

        EditCommand = ReactiveCommand.Create(EnableEditing);
        RenameScreenCommand = ReactiveCommand.Create<(BaseScreenParameter screen, string name)>(RenameScreen);
        CancelCommand = ReactiveCommand.Create(CancelChanges);
        SaveChangesCommand = ReactiveCommand.Create(ApplyChanges);
        DeleteItemCommand = ReactiveCommand.Create<BaseScreenParameter>(DeleteItem);
        MoveItemCommand = ReactiveCommand.Create<(int fromIndex, int toIndex)>(MoveItem);
        CloseCommand = ReactiveCommand.Create(CloseWindow);

        // Copies the manager's current items into a new collection, so later additions, removals
        // and moves reach the manager only through Save.
        FavoriteScreens = new (favoriteScreenManager.Screens.Items);

        // Sets HasScreens initially, because the CollectionChanged subscription exists only while
        // the view is activated.
        OnFavoriteScreensChanged();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // The subscription is disposed on deactivation, so collection changes made while the view
        // is inactive do not update HasScreens.
        Observable.FromEventPattern<System.Collections.Specialized.NotifyCollectionChangedEventHandler, System.Collections.Specialized.NotifyCollectionChangedEventArgs>(
                eventHandler => FavoriteScreens.CollectionChanged += eventHandler,
                eventHandler => FavoriteScreens.CollectionChanged -= eventHandler)
            .Subscribe(_ => OnFavoriteScreensChanged())
            .DisposeWith(disposables);
    }

    public void SelectItem(BaseScreenParameter parameter)
    {
        if (IsInEditMode)
        {
            return;
        }

        if (parameter == null)
        {
            return;
        }
        
        // A favorite that can no longer be opened is not returned. Instead it is reported, removed
        // from the list and saved at once.
        if (!parameter.IsAccessible)
        {
            AnalyticsManager.Add(GetType(), "FavoriteScreenListViewDelete", nameof(SelectItem)).RunAndForget();
            
            messagePresenter.Present(AppResources.FavoriteNoLongerValid).RunAndForget();
            DeleteInaccessibleItem(parameter);
            return;
        }
        
        // Hands back the chosen screen; CloseWindow uses the same path with null.
        ReturnResult(parameter);
    }

    private void CloseWindow()
    {
        AnalyticsManager.Add(GetType(), "FavoriteScreenListViewClose", nameof(CloseWindow)).RunAndForget();
        
        ReturnResult(null);
    }

    private void ApplyChanges()
    {
        AnalyticsManager.Add(GetType(), "FavoriteScreenListViewSaveChanges", nameof(ApplyChanges)).RunAndForget();
        
        IsInEditMode = false;
        // Persists the working list, including deletions and the order produced by MoveItem.
        favoriteScreenManager.Save(FavoriteScreens);
    }
    
    private void CancelChanges()
    {
        AnalyticsManager.Add(GetType(), "FavoriteScreenListViewCancel", nameof(CancelChanges)).RunAndForget();
        
        IsInEditMode = false;

        // Discards pending deletions and moves by refilling the list from the manager's stored
        // items.
        FavoriteScreens.Clear();
        FavoriteScreens.AddRange(favoriteScreenManager.Screens.Items);
    }

    private void RenameScreen((BaseScreenParameter screen, string name) param)
    {
        AnalyticsManager.Add(GetType(), "FavoriteScreenListViewRename", nameof(RenameScreen)).RunAndForget();
        
        // Changes the name on the screen object itself. The working list is not modified, so no
        // CollectionChanged event is raised.
        param.screen.Name = param.name;
    }
    
    private void EnableEditing()
    {
        AnalyticsManager.Add(GetType(), "FavoriteScreenListViewEdit", nameof(EnableEditing)).RunAndForget();
        
        IsInEditMode = true;
    }
    
    private void DeleteItem(BaseScreenParameter screen)
    {
        AnalyticsManager.Add(GetType(), "FavoriteScreenListViewDelete", nameof(DeleteItem)).RunAndForget();
        
        FavoriteScreens.Remove(screen);
    }
    
    private void DeleteInaccessibleItem(BaseScreenParameter screen)
    {
        FavoriteScreens.Remove(screen);
        
        // Saved immediately because SelectItem reaches this only outside edit mode, where no later
        // Save would follow.
        favoriteScreenManager.Save(FavoriteScreens);
    }

    private void MoveItem((int fromIndex, int toIndex) fromTo)
    {
        AnalyticsManager.Add(GetType(), "FavoriteScreenListViewMoveItem", nameof(MoveItem)).RunAndForget();
        
        // Move removes the item at fromIndex and inserts it at toIndex; for example, (0, 2) on [A,
        // B, C] gives [B, C, A]. An index out of range throws.
        FavoriteScreens.Move(fromTo.fromIndex, fromTo.toIndex);
    }
    
    private void OnFavoriteScreensChanged()
    {
        HasScreens = FavoriteScreens.Any();
    }
}
