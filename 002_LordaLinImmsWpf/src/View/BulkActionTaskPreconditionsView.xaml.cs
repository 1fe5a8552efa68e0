using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using DynamicData.Binding;

namespace LordaLin.Imms.Wpf.View
{
    [ContentPresentation(
        ContentId = "BulkActionWindow.BulkActionContent")]
    public partial class BulkActionTaskPreconditionsView : UserControlView<BulkActionTaskPreconditionsViewModel>
    {
        /// <summary>
        /// Local list of preceding task templates, kept in step with the model on the main thread.
        /// </summary>
        readonly IObservableCollection<BulkActionTaskPreconditionsModel.PrecedingTaskTemplateModel> items = new ObservableCollectionExtended<BulkActionTaskPreconditionsModel.PrecedingTaskTemplateModel>();

        public BulkActionTaskPreconditionsView()
        {
            InitializeComponent();
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            base.OnActivated(disposables);

            BulkActionTaskPreconditionsViewModel? bind = ViewModel;
            if (bind != null)
            {
                // The bind runs only when a view model exists at activation.
                bind.Model.PrecedingTaskTemplateModels.BindOnMainThread(items, disposables);
            }

            TaskPreconditionListBox.ItemsSource = items;

            // A change to the template list rewires every row so new rows can be selected.
            ViewModel?.Model
                .PrecedingTaskTemplateModels
                .Connect()
                .DistinctUntilChanged()
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(c => ReloadTaskPreconditionList())
                .DisposeWith(disposables);

            // ViewReloadToggle lets the view model redraw selection without changing the list.
            ViewModel?
                .WhenAnyValue(vm => vm.ViewReloadToggle)
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(c => ReloadTaskPreconditionList())
                .DisposeWith(disposables);

            DescriptionContainer.EntryName = BulkActionTaskPreconditionsModel.DescriptionHint;
            // Entry length is capped at BaseUpdateModel.DescriptionMaxLength, so longer text
            // cannot be typed.
            DescriptionContainer.EntryValueLayout.SetMaxLength(BaseUpdateModel.DescriptionMaxLength);

            // Change monitoring starts last, after bindings and the description field are set up.
            ViewModel?.Model.StartChangeMonitoring();
        }

        /// <summary>
        /// Selection here goes through TaskTemplateSelectCommand, and the checked state comes from
        /// the model's SelectedTaskTemplateIds.
        /// </summary>
        private void ReloadTaskPreconditionList()
        {
            if (ViewModel == null)
            {
                return;
            }

            for (int i = 0; i < TaskPreconditionListBox.Items.Count; i++)
            {
                BulkActionTaskPreconditionsModel.PrecedingTaskTemplateModel? model = TaskPreconditionListBox.Items[i] as BulkActionTaskPreconditionsModel.PrecedingTaskTemplateModel;
                if (model != null)
                {
                    model.OnSelected = () =>
                    {
                        ViewModel.TaskTemplateSelectCommand.InvokeCommand(model.Id);
                    };
                    // Contains does a linear scan of the selected ids for every row.
                    model.IsSelected = ViewModel.Model.SelectedTaskTemplateIds.Items.Contains(model.Id);
                }
            }
        }
    }
}
