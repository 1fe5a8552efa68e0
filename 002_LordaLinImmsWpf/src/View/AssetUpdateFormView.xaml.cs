/*
 * Shows the form for updating an asset or applying one of its transitions. When a view model that
 * has a model arrives, it wires the buttons and fields, builds the dynamic parts once and then
 * starts the model's change monitoring. UpdateUi rebuilds the dynamic parts: the description
 * label, the Update caption, the custom fields and the files section. It runs again whenever the
 * model flips RefreshUiToggle, and whenever a custom field asks for it. Every subscription and
 * binding made here, including those made during each rebuild, is added to the disposables passed
 * in with the view model.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Extensions;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "AssetUpdateWindow.AssetUpdateView")]
public sealed partial class AssetUpdateFormView : UserControlView<AssetUpdateFormViewModel>
{
    private ReactiveCommand<Unit, Unit> ClearEffectiveTimeCommand { get; }

    public AssetUpdateFormView()
    {
        InitializeComponent();
        ClearEffectiveTimeCommand = ReactiveCommand.Create(DoClearEffectiveTime);
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // Without a model nothing is bound or built, so the form stays empty until a view model
        // that carries one is set.
        if (ViewModel?.Model == null)
        {
            return;
        }

        // WhenAnyValue also emits the current value on subscription, so one rebuild is queued on
        // the main thread in addition to the direct UpdateUi call further down.
        ViewModel.WhenAnyValue(vm => vm.Model.RefreshUiToggle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateUi(disposables))
            .DisposeWith(disposables);

        // Assigned once rather than bound, so later changes to RestrictedFieldsText do not reach
        // the banner.
        BannerLayout.Text = ViewModel.RestrictedFieldsText;
        DescriptionContainer.EntryValueLayout.SetMaxLength(AssetUpdateModel.DescriptionMaxLength);

        // Update saves the update or applies the transition; Cancel asks to close. The description
        // (required when nothing else changes) and the backdated effective time are typed or
        // picked into the model; the effective time's delete clears it; the location opens its
        // picker, shown only for the states whose location may change.
        this.BindCommand(ViewModel, vm => vm.SaveCommand, v => v.UpdateButton).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.TryCloseCommand, v => v.CancelButton).DisposeWith(disposables);
        this.Bind(ViewModel, vm => vm.Model.Description, v => v.DescriptionContainer.EntryValue).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.DescriptionError, v => v.DescriptionError.ErrorText).DisposeWith(disposables);
        EffectiveTimeContainer.EntryName = AppResources.EffectiveTime;
        this.OneWayBind(ViewModel, vm => vm.Model.IsBackdatingEnabled, v => v.EffectiveTimeContainer.Visibility, enabled => enabled ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
        this.Bind(ViewModel, vm => vm.Model.EffectiveTime, v => v.EffectiveTimeContainer.EntryValue).DisposeWith(disposables);
        EffectiveTimeContainer.DeleteCommand = ViewModel.DeleteEffectiveTimeCommand;
        this.OneWayBind(ViewModel, vm => vm.Model.EffectiveTime, v => v.EffectiveTimeContainer.DeleteButtonVisibility, time => time.HasValue ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.EffectiveTimeError, v => v.EffectiveTimeError.ErrorText).DisposeWith(disposables);
        LocationContainer.EntryName = AppResources.Location;
        // Read once here; a later change to ShouldDisplayLocationField has no effect until the
        // view model is set again.
        LocationContainer.Visibility = ViewModel.Model.ShouldDisplayLocationField ? Visibility.Visible : Visibility.Collapsed;
        LocationContainer.ClickCommand = ViewModel.DisplayLocationsCommand;
        this.OneWayBind(ViewModel, vm => vm.Model.LocationName, v => v.LocationContainer.EntryValue).DisposeWith(disposables);

        // Builds the dynamic parts right away instead of waiting for the queued toggle emission.
        UpdateUi(disposables);

        // Called only after every binding and the first build are in place. UpdateUi reads
        // ChangeMonitor.HasChanges, which this monitor supplies.
        ViewModel.Model.StartChangeMonitoring();
    }

    private void UpdateUi(CompositeDisposable disposables)
    {
        if (ViewModel?.Model == null)
        {
            return;
        }

        // With no transition and no changes the label becomes DescriptionRequired. Once a
        // transition is set or any change is recorded, it becomes Description.
        DescriptionContainer.EntryName =
            ViewModel.Model.Transition != null || ViewModel.Model.ChangeMonitor.HasChanges
                ? AppResources.Description
                : AppResources.DescriptionRequired;

        // With no transition the button keeps the caption it already has.
        if (ViewModel.Model.Transition != null)
        {
            UpdateButton.Content = ViewModel.Model.Transition.Name;
        }

        // Zero groups collapses the custom fields section. One or more groups shows it.
        CustomFieldsContainer.Visibility =
            ViewModel.Model.CustomFieldsModel.Groups.Count == 0
                ? Visibility.Collapsed
                : Visibility.Visible;

        // Passing UpdateUi as the callback lets a custom field ask for a full rebuild. Each
        // rebuild adds its subscriptions to the same disposables, and they are released only when
        // the view model changes.
        CustomFieldsContainer.AddCustomFields(
            ViewModel.Model.CustomFieldsModel.EntityDetails,
            ViewModel.CustomFieldFileManager,
            ViewModel.AutoCompleteProvider,
            ViewModel.Model.CustomFieldsModel,
            () => UpdateUi(disposables),
            disposables);

        UpdateFilesSection(disposables);
    }

    private void UpdateFilesSection(CompositeDisposable disposables)
    {
        if (ViewModel?.Model == null)
        {
            return;
        }

        // Cleared first so that each rebuild leaves exactly one files layout in the section
        // instead of stacking them.
        FilesSection.Children.Clear();

        var updateFilesLayout = new Layouts.UpdateFilesLayout(
            ViewModel.FormFileManager,
            ViewModel.Model.Files,
            disposables,
            ViewModel.Model.FileErrors);

        FilesSection.Children.Add(updateFilesLayout);
    }

    private void DoClearEffectiveTime()
    {
        if (ViewModel == null)
        {
            return;
        }

        ViewModel.Model.EffectiveTime = null;
    }
}
