/*
 * Shows the user's saved search queries newest first and reports a picked query back through the
 * callback supplied in the screen parameter. The list is read from the session at construction and
 * read again on the main thread when a SearchHistoryUpdatedEvent arrives. The event bus
 * subscription lasts only as long as the activation's disposables.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using DynamicData;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels
{
    public class SearchHistoryViewModel : ViewModelWithBackStack<SearchHistoryViewModel.Parameter>
    {
        private readonly IHasUserSession hasUserSession;
        private readonly IEventBus eventBus;
        /// <summary>
        /// Exposed read-only through SearchHistory; holds the session's items in reverse order.
        /// </summary>
        private readonly SourceList<string> searchHistory = new();
        private Parameter screenParameter;
        private Action<string>? onSearchQuerySelected;

        public IObservableList<string> SearchHistory => searchHistory;

        public SearchHistoryViewModel(IViewModelNavigator navigator,
                                      IHasUserSession hasUserSession,
                                      IEventBus eventBus) : base(navigator)
        {
            this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
            this.eventBus       = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            ClearCommand        = ReactiveCommand.Create(DoClear);
            UpdateSearchHistoryList();
        }

        public ReactiveCommand<Unit, Unit> ClearCommand { get; }

        public override void SetParameter(Parameter parameter)
        {
            base.SetParameter(parameter);
            screenParameter     = parameter;
            onSearchQuerySelected = parameter.OnSearchQuerySelected;
        }

        /// <summary>
        /// Replaces only the back stack on the stored parameter and reapplies it, so the selection
        /// callback stays the same.
        /// </summary>
        public void UpdateScreenBackStack(IImmutableStack<ViewModelBackStackEntry> newBackStack)
        {
            screenParameter.BackStack = newBackStack;
            SetParameter(screenParameter);
        }

        public void SelectHistoryItem(string searchQuery) => DoSave(searchQuery);

        /// <summary>
        /// The index counts from the top of the reversed list, so 0 is the item the session holds
        /// last; any index outside the list throws.
        /// </summary>
        public void SelectHistoryItem(int index)
        {
            if (index < 0 || index >= searchHistory.Count) throw new IndexOutOfRangeException();
            DoSave(searchHistory.Items.ElementAt(index));
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            base.OnActivated(disposables);
            eventBus.Subscribe(this).DisposeWith(disposables);
        }

        private void UpdateSearchHistoryList()
        {
            // Reversing puts the session's last item first, e.g. [a, b, c] is shown as [c, b, a].
            var historyItems = hasUserSession.GetSearchHistory().ToList();
            historyItems.Reverse();
            searchHistory.Set(historyItems);
        }

        /// <summary>
        /// Analytics is posted without awaiting; the session copy and the displayed list are both
        /// cleared so they stay in step.
        /// </summary>
        private void DoClear()
        {
            eventBus.PostAnalyticsEvent(GetType(), "SearchHistoryViewClear").RunAndForget();
            hasUserSession.ClearSearchHistory();
            searchHistory.Clear();
        }

        private void DoSave(string selectedOption)
        {
            onSearchQuerySelected?.Invoke(selectedOption);
        }

        [Subscribe(EventHandlerType.MainThread)]
        private void OnSearchHistoryUpdated(SearchHistoryUpdatedEvent @event) => UpdateSearchHistoryList();

        public sealed class Parameter : ViewModelBackStackParameter
        {
            public Action<string>? OnSearchQuerySelected { get; set; }
        }
    }
}
