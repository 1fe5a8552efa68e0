/*
 * Edits the preceding-task preconditions of a bulk action: a list of task templates that can be
 * ticked, an optional description field, and save and cancel controls. On activation,
 * Model.PrecedingTaskTemplateModels feeds the items behind TaskPreconditionListBox. A change to
 * that list or to ViewReloadToggle reruns ReloadTaskPreconditionList on the main thread, which
 * reapplies each row's callback and tick from Model.SelectedTaskTemplateIds. Change monitoring on
 * the model is started only once all bindings and command wiring are done.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using DynamicData.Binding;

namespace LordaLin.Imms.Wpf.View
{
    [ContentPresentation(
        ContentId = "BulkActionWindow.BulkActionContent")]
    public partial class BulkActionTaskPreconditionsView : UserControlView<BulkActionTaskPreconditionsViewModel>
    {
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
                // Bound before items becomes the ItemsSource; the list box otherwise shows the
                // empty collection.
                bind.Model.PrecedingTaskTemplateModels.BindOnMainThread(items, disposables);
            }

            TaskPreconditionListBox.ItemsSource = items;

            ViewModel?.Model
                .PrecedingTaskTemplateModels
                .Connect()
                .DistinctUntilChanged()
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(c => ReloadTaskPreconditionList())
                .DisposeWith(disposables);

            ViewModel?
                .WhenAnyValue(vm => vm.ViewReloadToggle)
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(c => ReloadTaskPreconditionList())
                .DisposeWith(disposables);

            // The hint and maximum length are set before the null check, so the description field
            // is configured even when there is no view model.
            DescriptionContainer.EntryName = BulkActionTaskPreconditionsModel.DescriptionHint;
            DescriptionContainer.EntryValueLayout.SetMaxLength(BaseUpdateModel.DescriptionMaxLength);

            if (ViewModel == null)
            {
                return;
            }

            // The optional comments, shown as the model says.
            this.Bind(ViewModel, vm => vm.Model.Description, v => v.DescriptionContainer.EntryValue)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.Model.IsDescriptionVisible, v => v.DescriptionContainer.Visibility,
                    isVisible => isVisible ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(disposables);

            // When forms can be opened after the save (ShowFormMenu), "Save and open form" / "Save and
            // close" replace the plain Save and Cancel.
            var showFormMenu = ViewModel.Model.ShowFormMenu;
            // ShowFormMenu is read once per activation, not bound, so a later change in the model
            // leaves these visibilities as they are until the view activates again.
            SaveButton.Visibility = showFormMenu ? Visibility.Collapsed : Visibility.Visible;
            CancelButton.Visibility = showFormMenu ? Visibility.Collapsed : Visibility.Visible;
            SaveFormActions.Visibility = showFormMenu ? Visibility.Visible : Visibility.Collapsed;
            // These three commands are plain assignments rather than BindCommand, so they are not
            // added to the activation disposables. CloseIfNotDirtyCommand serves both the menu's
            // cancel and the plain Cancel button.
            SaveFormActions.SaveOpenFormCommand = ViewModel.SaveOpenFormCommand;
            SaveFormActions.SaveCloseCommand = ViewModel.SaveCloseCommand;
            SaveFormActions.CancelCommand = ViewModel.CloseIfNotDirtyCommand;
            this.BindCommand(ViewModel, vm => vm.SaveCommand, v => v.SaveButton)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.CloseIfNotDirtyCommand, v => v.CancelButton)
                .DisposeWith(disposables);

            // Runs on every activation, after the Description binding and all command wiring above
            // are in place.
            ViewModel.Model.StartChangeMonitoring();
        }

        private void ReloadTaskPreconditionList()
        {
            if (ViewModel == null)
            {
                return;
            }

            // This reads the list box's own Items, so only rows it holds now are refreshed;
            // entries of another type are skipped.
            for (int i = 0; i < TaskPreconditionListBox.Items.Count; i++)
            {
                BulkActionTaskPreconditionsModel.PrecedingTaskTemplateModel? model = TaskPreconditionListBox.Items[i] as BulkActionTaskPreconditionsModel.PrecedingTaskTemplateModel;
                if (model != null)
                {
                    model.OnSelected = () =>
                    {
                        // Unlike the other bulk action lists, a tick goes through
                        // TaskTemplateSelectCommand with the row's Id instead of a direct toggle
                        // method; the lambda captures this iteration's model.
                        ViewModel.TaskTemplateSelectCommand.InvokeCommand(model.Id);
                    };
                    // A row whose Id is in the selected Ids is ticked and any other row is
                    // cleared, even if it was ticked before; each reload recomputes this for every
                    // row by scanning the selection.
                    model.IsSelected = ViewModel.Model.SelectedTaskTemplateIds.Items.Contains(model.Id);
                }
            }
        }
    }
}
