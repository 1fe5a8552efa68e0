/*
 * Lets the user pick which custom fields a bulk action should change. Fields are grouped under
 * section headers. Each field gets a selectable row backed by a BulkActionCustomFieldObject, which
 * mirrors the view model's selection for that field's attribute id. A click toggles the selection
 * in the view model. The view model flips ViewReloadToggle, and every object then re-reads its
 * selected state and summary text, which flow into the row through subscriptions. The list is
 * rebuilt whenever the view model's Model changes.
 */
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;
using DynamicData.Binding;
using LordaLin.Imms.Data;
using ReactiveUI;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;
using IListExtensions = Telerik.Windows.Controls.Map.IListExtensions;
using System.Windows.Input;
using DataObject = LordaLin.Imms.Data.DataObject;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "BulkActionWindow.BulkActionContent")]
public partial class BulkActionCustomFieldSelectionView : UserControlView<BulkActionCustomFieldSelectionViewModel>
{
    /// <summary>
    /// Per-field state for one row. It asks the view model whether the field's attribute id is
    /// selected, and it owns the subscription that keeps that answer current.
    /// </summary>
    public sealed class BulkActionCustomFieldObject : DataObject, IDisposable
    {
        private bool isSelected;
        private string itemsText;

        private readonly BulkActionCustomFieldSelectionViewModel viewModel;
        private readonly CompositeDisposable disposables;

        public CustomField CustomField { get; }

        public bool IsSelected
        {
            get => isSelected;
            private set => SetProperty(ref isSelected, value);
        }

        public string ItemsText
        {
            get => itemsText;
            private set => SetProperty(ref itemsText, value);
        }

        public ICommand ClickCommand { get; }

        public BulkActionCustomFieldObject(BulkActionCustomFieldSelectionViewModel viewModel, CustomField customField)
        {
            this.viewModel = viewModel;
            CustomField = customField;
            disposables = new CompositeDisposable();

            ClickCommand = ReactiveCommand.Create(
                () => { viewModel.ToggleSelection(customField.TypeAttributeModel.Attribute.Id); });

            // Re-reads the selection on every reload toggle, not only for this field, because a
            // single toggle call may affect any of them. WhenAnyValue also emits at once on
            // subscribe.
            viewModel.WhenAnyValue(vm => vm.ViewReloadToggle)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => { SetSelected(customField); })
                .DisposeWith(disposables);

            // Sets the state synchronously so the row shows the right value before the main-thread
            // emission arrives.
            SetSelected(customField);
        }

        public void Dispose()
        {
            disposables?.Dispose();
        }

        private void SetSelected(CustomField customField)
        {
            IsSelected = viewModel.IsSelected(customField.TypeAttributeModel.Attribute.Id);

            // A selected field shows the summary of the entities being updated, and an unselected
            // one shows null, which leaves the row's value empty.
            ItemsText = IsSelected ? viewModel.Model.EntityModelsToUpdateString : null;
        }
    }

    public BulkActionCustomFieldSelectionView()
    {
        InitializeComponent();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        if (ViewModel == null)
        {
            return;
        }

        // DistinctUntilChanged skips rebuilds when the same model instance is reported again.
        ViewModel.WhenAnyValue(vm => vm.Model)
            .DistinctUntilChanged()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => { UpdateUi(disposables); })
            .DisposeWith(disposables);

        // Enabled once at least one field is chosen (IsContinueEnabled drives the command).
        this.BindCommand(ViewModel, vm => vm.ContinueCommand, v => v.ContinueButton)
            .DisposeWith(disposables);
    }

    private void UpdateUi(CompositeDisposable disposables)
    {
        if (ViewModel == null)
        {
            return;
        }

        // Rows from any earlier build are removed before the groups are walked again.
        CustomFieldContainer.Children.RemoveAll();

        foreach (var customFieldGroup in ViewModel.Model.CustomFieldsModel.Groups)
        {
            var entryItems = new List<SelectItemValueLayout>();

            // A group missing from GroupTypeMap yields an empty list, so it produces no rows
            // instead of failing.
            foreach (var customField in ViewModel.Model.CustomFieldsModel.GroupTypeMap.GetOrDefault(customFieldGroup, [])!)
            {
                var model = new BulkActionCustomFieldObject(ViewModel, customField);

                var entryItem = new SelectItemValueLayout
                {
                    EntryName = model.CustomField.Name, ClickCommand = model.ClickCommand
                };

                // Each row follows its object's IsSelected and ItemsText. These subscriptions live
                // until the view's activation disposables are released.
                model.WhenAnyValue(it => it.IsSelected)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(isSelected => { entryItem.IsSelected = isSelected; })
                    .DisposeWith(disposables);

                model.WhenAnyValue(it => it.ItemsText)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(itemsText => { entryItem.EntryValue = itemsText; })
                    .DisposeWith(disposables);

                entryItems.Add(entryItem);
            }

            // Groups without fields get no header, so no empty sections appear.
            if (entryItems.Count == 0)
            {
                continue;
            }

            var sectionHeader = new SectionHeaderLayout();
            sectionHeader.SetHeader(customFieldGroup.Name);

            CustomFieldContainer.Children.Add(sectionHeader);
            CustomFieldContainer.Children.AddRange(entryItems);
        }
    }
}
