/*
 * Modal form for editing a device's custom fields, its effective time and its files. Whenever a
 * non-null model arrives or its refresh toggle changes, UpdateUi rebuilds the custom-field editors
 * and the files section. Error-list changes refresh the error area. Effective-time changes show or
 * hide its delete button, and CanSave gates the save button. Save and close come from view-model
 * commands. FileManager and EventBus pass through from the view model's form file manager for
 * IFilesLayout, and both are null without a view model.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using DynamicData;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Extensions;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = nameof(DeviceCustomFieldsWindow), Modal = true)]
public sealed partial class DeviceCustomFieldsWindow : BaseFormWindow<DeviceCustomFieldsViewModel>, IFilesLayout
{
    public IFileManager? FileManager => ViewModel?.FormFileManager.FileManager;

    public IEventBus? EventBus => ViewModel?.FormFileManager.EventBus;

    private ReactiveCommand<Unit, Unit> ClearEffectiveTimeCommand { get; }

    public DeviceCustomFieldsWindow()
    {
        InitializeComponent();

        // Created once here so it exists before UpdateUi hands it to the effective-time container.
        ClearEffectiveTimeCommand = ReactiveCommand.Create(DoClearEffectiveTime);
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        ViewModel?.WhenAnyValue(vm => vm.Model)
            .Where(model => model != null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => { UpdateUi(disposables); })
            .DisposeWith(disposables);

        // Rebuilds the form whenever the toggle changes; the custom-field editors get a callback
        // that calls SetNeedsUiRefresh on the model.
        ViewModel?.WhenAnyValue(vm => vm.Model.RefreshUiToggle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => { UpdateUi(disposables); })
            .DisposeWith(disposables);

        ViewModel?.ErrorMessages.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => { UpdateErrorMessages(); })
            .DisposeWith(disposables);

        // A value shows the delete button and null collapses it, so an empty date offers nothing
        // to clear.
        ViewModel?.WhenAnyValue(vm => vm.Model.EffectiveTime)
            .Select(effectiveTime => effectiveTime.HasValue ? Visibility.Visible : Visibility.Collapsed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(visibility => { EffectiveTimeContainer.DeleteButtonVisibility = visibility; })
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.CanSave)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(canSave => { FormActionsLayout.SaveButton.IsEnabled = canSave; })
            .DisposeWith(disposables);

        if (ViewModel is { } viewModel)
        {
            this.Bind(viewModel, vm => vm.Model.EffectiveTime, v => v.EffectiveTimeContainer.EntryValue).DisposeWith(disposables);
            FormActionsLayout.SaveCommand = viewModel.SaveCommand;
            FormActionsLayout.CloseCommand = viewModel.CloseIfNotDirtyCommand;
        }

        // Runs once per non-null model and has no ObserveOn, so monitoring starts on whatever
        // thread raised the change.
        ViewModel?.WhenAnyValue(vm => vm.Model)
            .Where(model => model != null)
            .Subscribe(model => { model!.StartChangeMonitoring(); })
            .DisposeWith(disposables);
    }

    private void UpdateUi(CompositeDisposable disposables)
    {
        if (ViewModel?.Model is null)
        {
            return;
        }

        // Hidden entirely when the model does not allow backdating.
        EffectiveTimeContainer.Visibility = ViewModel.Model.IsBackdatingEnabled ? Visibility.Visible : Visibility.Collapsed;
        EffectiveTimeContainer.DeleteCommand = ClearEffectiveTimeCommand;

        CustomFieldsContainer.AddCustomFields(ViewModel.Model.CustomFieldsModel.EntityDetails,
            ViewModel.CustomFieldFileManager,
            ViewModel.AutoCompleteProvider, ViewModel.Model.CustomFieldsModel,
            () => ViewModel?.Model?.SetNeedsUiRefresh(), disposables);

        // Cleared first so repeated UpdateUi calls leave one files layout instead of stacking
        // copies.
        FilesSection.Children.Clear();
        FilesSection.Children.Add(new UpdateFilesLayout(ViewModel.FormFileManager, ViewModel.Model.Files,
            disposables, ViewModel.Model.FileErrors, true, true, true, true, true, true));
    }

    private void UpdateErrorMessages()
    {
        if (ViewModel is null)
        {
            return;
        }

        // Passes a copied list so the container works on a snapshot of the current errors.
        ErrorContainer?.Refresh(ViewModel.ErrorMessages.Items.ToList());

        // Scrolls only when errors exist, so an empty list leaves the scroll position alone.
        if (ViewModel.ErrorMessages.Items.Any())
        {
            ScrollViewer.ScrollToBottom();
        }
    }

    private void DoClearEffectiveTime()
    {
        if (ViewModel?.Model is null)
        {
            return;
        }

        // Through the EffectiveTime observation above, this collapses the delete button.
        ViewModel.Model.EffectiveTime = null;
    }
}
