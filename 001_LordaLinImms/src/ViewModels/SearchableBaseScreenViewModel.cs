/*
 * Base for searchable screens that tells the search machinery it is ready each time its view
 * appears, and flips a reactive flag whenever a ClearSelectionEvent arrives so that bound views
 * can react to it.
 */
using System.Collections.Immutable;
using System.Reactive.Disposables;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels
{
    public abstract partial class SearchableBaseScreenViewModel<TParameter> : BaseScreenViewModel<TParameter>,
                                                                              ISearchableListViewModel
        where TParameter : BaseScreenParameter, new()
    {
        /// <summary>
        /// The [Reactive] generator turns this field into a ClearSelection property that raises
        /// change notifications; the value itself means nothing, only the change does.
        /// </summary>
        [Reactive] private bool clearSelection;

        protected SearchableBaseScreenViewModel(IViewModelNavigator navigator, IRecentScreenManager recentScreenManager,
                                                IDataActionExecutor dataActionExecutor, IEventBus eventBus,
                                                IFavoriteScreenManager favoriteScreenManager,
                                                IHasUserSession hasUserSession) : base(navigator, recentScreenManager,
                                                                                       dataActionExecutor, eventBus,
                                                                                       favoriteScreenManager,
                                                                                       hasUserSession)
        {
        }

        protected override void OnViewAppeared(ViewStateFlags flags)
        {
            // Base handling runs first; OnReadyForSearch is then reached through an explicit cast
            // to ISearchableListViewModel, as an interface member not reachable on the class
            // itself.
            base.OnViewAppeared(flags);
            ((ISearchableListViewModel)this).OnReadyForSearch(EventBus);
        }

        [Subscribe(EventHandlerType.Default)]
        private void OnClearSelectionEvent(ClearSelectionEvent _)
        {
            // Toggling instead of setting true makes every event produce a change: two events in a
            // row give true and then false, and both are observed.
            ClearSelection = !ClearSelection;
        }
    }
}
