using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels
{
    /// <summary>
    /// Picker base that tracks whether recent-user sections should show; subclasses supply the
    /// recent list.
    /// </summary>
    public abstract class BaseRecentUserPickerListViewModel : ItemPickerListViewModel
    {
        protected readonly Models.IHasUserSession HasUserSession;

        public bool ShouldShowSections { get; private set; }

        public abstract bool HasRecentUsers { get; }

        public abstract List<PickerItem> GetRecentUsers();

        protected BaseRecentUserPickerListViewModel(
            IViewModelNavigator navigator,
            Models.IHasUserSession hasUserSession,
            Utilities.IAnalyticsManager analyticsManager)
            : base(navigator, analyticsManager)
        {
            HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        }

        /// <summary>
        /// Runs on each activation; the subscription is disposed with the activation's disposables.
        /// </summary>
        protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            base.OnActivated(disposables);

            // WhenAnyValue emits the current SearchText first, so ShouldShowSections is set before
            // any typing.
            this.WhenAnyValue(vm => vm.SearchText)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(searchText =>
                {
                    // Empty, null or whitespace-only search shows sections; any visible character
                    // hides them.
                    this.ShouldShowSections = string.IsNullOrWhiteSpace(searchText);
                })
                .DisposeWith(disposables);
        }
    }
}
