/*
 * Drives the form for adding or editing one resource usage record inside
 * ResourceUsageUpdateWindow. On each activation it watches the view model's Model to pick which
 * name input is shown, set the name captions, enable the total cost and refresh the error list. It
 * then binds the typed fields and hands the picker and form commands to their containers. For
 * miscellaneous usages, the suggestion box offers names from a local copy of
 * MiscellaneousUsageNameModels, filtered as the user types. Change monitoring starts only after
 * all bindings are in place, and the text handler added here is removed in OnDeactivated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using Telerik.Windows.Controls.AutoSuggestBox;
using TextChangedEventArgs = Telerik.Windows.Controls.AutoSuggestBox.TextChangedEventArgs;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(WindowId = nameof(ResourceUsageUpdateWindow),
    ContentId = nameof(ResourceUsageUpdateWindow) + "." + nameof(ResourceUsageUpdateWindow.ResourceUsageEditView))]
public partial class ResourceUsageUpdateFormView : UserControlView<ResourceUsageUpdateFormViewModel>
{
    /// <summary>
    /// Local mirror of the view model's miscellaneous usage names; the suggestion filter reads from
    /// it, not from the view model.
    /// </summary>
    private readonly DynamicData.Binding.IObservableCollection<MiscellaneousUsageNameModel> miscellaneousUsageNameModels = new DynamicData.Binding.ObservableCollectionExtended<MiscellaneousUsageNameModel>();
    public ResourceUsageUpdateFormView()
    {
        InitializeComponent();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // Without a view model nothing is bound, so the form stays empty and no text handler is
        // attached.
        if (ViewModel is null)
        {
            return;
        }

        // The name list is only needed for miscellaneous usages, so the mirror is bound once a
        // model of that type appears.
        ViewModel.WhenAnyValue(vm => vm.Model)
            .Where(model => model?.Type is ResourceUsageModelType.MiscellaneousUsage)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                ViewModel.MiscellaneousUsageNameModels.BindOnMainThread(miscellaneousUsageNameModels, disposables);
            })
            .DisposeWith(disposables);

        // Material usage hides the suggestion box and keeps the plain name entry; every other type
        // hides the plain entry and keeps the suggestion box.
        ViewModel.WhenAnyValue(vm => vm.Model)
            .Where(model => model is not null)
            .Select(model => model.Type)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(type =>
            {
                if (type is ResourceUsageModelType.MaterialUsage)
                {
                    NameAutoCompleteBoxLayout.Visibility = Visibility.Collapsed;
                }
                else
                {
                    NameEntryLayout.Visibility = Visibility.Collapsed;
                }
            })
            .DisposeWith(disposables);

        // The same caption goes to all three name layouts, of which only one input stays visible;
        // for example, a material usage shows MaterialRequired.
        ViewModel.WhenAnyValue(vm => vm.Model)
            .Where(model => model is not null)
            .Select(model => model.Type is ResourceUsageModelType.MaterialUsage
                ? AppResources.MaterialRequired
                : AppResources.ExpenseRequired)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(text =>
            {
                NameEntryLayout.EntryName = text;
                NameEntryLabelLayout.EntryName = text;
                NameAutoCompleteBoxLayout.EntryName = text;
            })
            .DisposeWith(disposables);

        ViewModel.WhenAnyValue(vm => vm.Model.IsCostAmountReadOnly)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(costAmountReadOnly =>
            {
                TotalCostEntry.EntryValueLayout.IsEnabled = !costAmountReadOnly;
            })
            .DisposeWith(disposables);

        //Monitor the changes to the ErrorMessages
        ViewModel.WhenAnyValue(vm => vm.Model.ErrorMessages)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(it =>
            {
                UpdateErrorMessages();
            })
            .DisposeWith(disposables);
        
        NameEntryLayout.EntryValueLayout.TextInputField.IsClearButtonVisible = false;
        // This handler is added on every activation, so OnDeactivated must remove it, or each
        // reactivation would stack another handler.
        NameAutoCompleteBoxLayout.AutoCompleteBox.TextChanged += RadAutoSuggestBox_TextChanged;

        // The name is typed (the text entry or the suggestion box) or picked from the materials;
        // the unit and currency are picked.
        this.Bind(ViewModel, vm => vm.Model.Name, v => v.NameEntryLayout.EntryValue).DisposeWith(disposables);
        this.Bind(ViewModel, vm => vm.Model.Name, v => v.NameAutoCompleteBoxLayout.Text).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.Name, v => v.NameEntryLabelLayout.EntryValue).DisposeWith(disposables);
        NameEntryLabelLayout.ClickCommand = ViewModel.DisplayMaterialsCommand;
        this.Bind(ViewModel, vm => vm.Model.ResourceAmount, v => v.AmountEntry.EntryValue).DisposeWith(disposables);
        UnitOfMeasurementContainer.ClickCommand = ViewModel.DisplayUnitOfMeasurementCommand;
        this.OneWayBind(ViewModel, vm => vm.Model.UomName, v => v.UnitOfMeasurementContainer.EntryValue).DisposeWith(disposables);
        this.Bind(ViewModel, vm => vm.Model.CostAmount, v => v.TotalCostEntry.EntryValue).DisposeWith(disposables);
        CurrencyContainer.ClickCommand = ViewModel.DisplayCurrencyCommand;
        this.OneWayBind(ViewModel, vm => vm.Model.CurrencyName, v => v.CurrencyContainer.EntryValue).DisposeWith(disposables);
        // The description is typed into the model, which saves it.
        DescriptionEntry.EntryValueLayout.SetMaxLength(ResourceUsageUpdateModel.DescriptionMaxLength);
        this.Bind(ViewModel, vm => vm.Model.Description, v => v.DescriptionEntry.EntryValue).DisposeWith(disposables);

        FormActionsLayout.SaveCommand = ViewModel.SaveCommand;
        FormActionsLayout.CloseCommand = ViewModel.TryCloseCommand;
        // Records that cannot be deleted get no delete action.
        FormActionsLayout.DeleteCommand = ViewModel.Model.CanBeDeleted ? ViewModel.DeleteCommand : null;

        // Monitoring starts last, after the bindings above have written their first values into
        // the controls and the model.
        ViewModel.Model.StartChangeMonitoring();
    }

    protected override void OnDeactivated()
    {
        NameAutoCompleteBoxLayout.AutoCompleteBox.TextChanged -= RadAutoSuggestBox_TextChanged;
        base.OnDeactivated();
    }

    private void UpdateErrorMessages()
    {
        if (ViewModel is null)
        {
            return;
        }

        ErrorContainer?.Refresh(ViewModel.Model.ErrorMessages);

        // With at least one error the form scrolls to its end; with none, the scroll position is
        // left alone.
        if (ViewModel.Model.ErrorMessages.Any())
        {
            ScrollViewer.ScrollToBottom();
        }
    }

    private void RadAutoSuggestBox_TextChanged(object? sender, TextChangedEventArgs e)
    {
        // Picking a suggestion also raises TextChanged; that case is skipped so the chosen text
        // does not refilter the list.
        if (e.Reason == TextChangeReason.SuggestionChosen)
        {
            return;
        }

        NameAutoCompleteBoxLayout.AutoCompleteBox.ItemsSource = GetMiscellaneousUsageNameModelsByText(NameAutoCompleteBoxLayout.AutoCompleteBox.Text);
    }

    private IEnumerable<MiscellaneousUsageNameModel> GetMiscellaneousUsageNameModelsByText(string searchText)
    {
        if (!string.IsNullOrWhiteSpace(searchText))
        {
            // This is a case-insensitive substring match: typing "oil" keeps a name "Motor Oil".
            // The result is lazy and is evaluated against the mirror when the box enumerates it.
            return miscellaneousUsageNameModels.Where(it => it.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase));
        }

        // Empty or whitespace text offers no suggestions at all.
        return [];
    }
}
