/*
 * Lists a case's miscellaneous expense entries and forwards selections to the view model. On each
 * view model change, the header and add action are configured. A local collection shown by the
 * list is then kept in step with the current Model's Models source, and it is rebuilt from scratch
 * whenever Model changes to a non-null value. Picking an entry sends it to the update command.
 */
namespace LordaLin.Imms.Wpf.View
{
    using System;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using DynamicData.Binding;
    using LordaLin.Imms.Models;
    using LordaLin.Imms.Utilities;
    using LordaLin.Imms.ViewModels;
    using LordaLin.Imms.Wpf.Utilities;
    using ReactiveUI;
    using Telerik.Windows.Controls;

    public partial class CaseMiscellaneousUsageListView : UserControlView<CaseMiscellaneousUsageListViewModel>
    {
        /// <summary>
        /// The list box keeps this same instance as its ItemsSource; rebinding only clears and
        /// refills it.
        /// </summary>
        private readonly IObservableCollection<ResourceUsageModel> models = new ObservableCollectionExtended<ResourceUsageModel>();
        private readonly RadListBoxSelectionHandler<ResourceUsageModel> selectionHandler;

        public CaseMiscellaneousUsageListView()
        {
            this.InitializeComponent();
            // Equality uses ResourceUsageId, so a replaced instance of an entry is treated as the
            // same selected item, and null equals null.
            this.selectionHandler = new (
                this.MiscellaneousUsageList,
                equals: static (x, y) => x?.ResourceUsageId == y?.ResourceUsageId);
        }

        protected override void OnViewModelChanged(CompositeDisposable disposables)
        {
            base.OnViewModelChanged(disposables);

            this.SectionHeader.SetHeader(AppResources.MiscellaneousExpenses);
            this.AddActionView.ActionCommand = this.ViewModel?.AddNewResourceUsageCommand;
            this.AddActionView.ActionText = AppResources.AddMiscellaneousExpense;
            this.MiscellaneousUsageList.ItemsSource = this.models;

            // The header, add action and items source are set before this check, so a view with no
            // view model is still laid out, with a null add command.
            if (this.ViewModel is null)
            {
                return;
            }

            var modelBinding = new SerialDisposable().DisposeWith(disposables);
            this.ViewModel
                .WhenAnyValue(static vm => vm.Model)
                .Where(static model => model is not null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(
                    model =>
                    {
                        // Disposing the previous binding first means the old Models source cannot
                        // add items after the Clear below.
                        modelBinding.Disposable = Disposable.Empty;
                        this.models.Clear();
                        modelBinding.Disposable = model
                            .Models
                            .Connect()
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Bind(this.models)
                            .Subscribe();
                    })
                .DisposeWith(disposables);

            // ViewModel is read at selection time, so the command always goes to the current view
            // model.
            this.selectionHandler.SelectionChanged = model => this.ViewModel?.UpdateResourceUsageCommand.InvokeCommand(model);
        }
    }
}
