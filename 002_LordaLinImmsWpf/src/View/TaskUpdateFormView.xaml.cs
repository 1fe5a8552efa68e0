/*
 * A WPF user control for editing a task update: it shows the model's status reason, comments,
 * progress, backdated effective time and error messages, plus rows for activities and for material
 * and miscellaneous resource usages. When a view model is attached, OnViewModelChanged subscribes
 * to the model and its collections, moves each notification to the UI thread, and refreshes the
 * matching section. Every subscription is added to the supplied disposables. The Add buttons are
 * wired once in the constructor. Row layouts are rebuilt on every refresh, and each row calls the
 * edit or delete command with its item's Uuid.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "TaskUpdateWindow.TaskUpdateContent")]
public partial class TaskUpdateFormView : UserControlView<TaskUpdateFormViewModel>
{
    #region Fields & Properties

    /// <summary>
    /// UpdateEffectiveTime hands this command to the effective-time container as its delete action;
    /// running it clears the model's EffectiveTime.
    /// </summary>
    private ReactiveCommand<Unit, Unit> ClearEffectiveTimeCommand { get; }

    #endregion

    #region Lifecycle Management

    public TaskUpdateFormView()
    {
        InitializeComponent();
        
        // This is created before any view model exists, so DoClearEffectiveTime checks ViewModel
        // and Model when it runs, not when it is created.
        ClearEffectiveTimeCommand = ReactiveCommand.Create(DoClearEffectiveTime);
        
        ActivitiesSectionHeader.SetHeader(AppResources.Activities);
        AddActivityLayout.Label.Content = AppResources.Activity;
        
        MaterialUsagesSectionHeader.SetHeader(AppResources.MaterialUsage);
        AddMaterialUsageLayout.Label.Content = AppResources.MaterialUsage;
        
        MiscellaneousUsagesSectionHeader.SetHeader(AppResources.MiscellaneousExpenses);
        AddMiscellaneousUsageLayout.Label.Content = AppResources.MiscellaneousExpense;

        // These run once per control instance, so the Add handlers are attached once however many
        // view models are assigned later.
        ConfigureActivitiesSection();
        ConfigureMaterialUsagesSection();
        ConfigureMiscellaneousUsagesSection();
    }
    
    #endregion

    #region View Initialization
    
    protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // WhenAnyValue emits the current Model as soon as it is subscribed, so UpdateUi runs once
        // on attach and again each time Model is replaced.
        ViewModel?
            .WhenAnyValue(vm => vm.Model)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateUi())
            .DisposeWith(disposables);
        
        // The status reason and error messages are refreshed only by their own streams below, not
        // by UpdateUi.
        ViewModel?
            .WhenAnyValue(vm => vm.Model.StatusReason)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateStatusReason())
            .DisposeWith(disposables);
        
        ViewModel?
            .WhenAnyValue(vm => vm.Model.ErrorMessages)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateErrorMessages())
            .DisposeWith(disposables);

        // The delete button is shown only while a time is set: a null EffectiveTime gives
        // Collapsed, and any value gives Visible.
        ViewModel?
            .WhenAnyValue(vm => vm.Model.EffectiveTime)
            .Select(effectiveTime =>
            {
                return effectiveTime.HasValue ? Visibility.Visible : Visibility.Collapsed;
            })
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(visibility => EffectiveTimeContainer.DeleteButtonVisibility = visibility)
            .DisposeWith(disposables);

        // The change streams follow the Activities and ResourceUsages collections of the current
        // Model, switching to the new model's collections when Model is replaced.
        ViewModel?
            .WhenAnyValue(vm => vm.Model)
            .Where(model => model is not null)
            .Select(model => model.Activities.Connect())
            .Switch()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateActivities())
            .DisposeWith(disposables);

        // Switch drops the previous model's change stream when Model changes, so a stale
        // collection cannot trigger a refresh.
        ViewModel?
            .WhenAnyValue(vm => vm.Model)
            .Where(model => model is not null)
            .Select(model => model.ResourceUsages.Connect())
            .Switch()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateResourceUsages())
            .DisposeWith(disposables);

        // The progress entry holds a decimal, but the model stores an int. A cleared entry, or a
        // value that TryConvertToInt32 rejects, sets Progress to null; an entry of 42 stores 42.
        ProgressContainer
            .WhenAnyValue(v => v.EntryValue)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(decimalValue =>
            {
                // The entry can raise a change while no view model or model is attached, so that
                // value is dropped.
                if (ViewModel?.Model == null)
                    return;

                ViewModel.Model.Progress =
                    decimalValue.HasValue
                    && DecimalExtensions.TryConvertToInt32(decimalValue.Value, out var intValue)
                        ? intValue
                        : null;
            })
            .DisposeWith(disposables);

        ViewModel?.Model.StartChangeMonitoring();
        
        // Every call above uses ?. and does nothing without a view model; the bindings below need
        // a non-null ViewModel.
        if (ViewModel == null)
            return;

        // BindCommand links the button's click and enabled state to the command, and the
        // disposables release that link.
        this.BindCommand(ViewModel, vm => vm.SaveCommand, v => v.UpdateButton)
            .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.CloseCommand, v => v.CancelButton)
            .DisposeWith(disposables);

        // The status reason opens its picker and its delete button clears it, as the update
        // forms' state reason does; the comments are typed into the model.
        StatusReasonContainer.ClickCommand = ViewModel.ShowStatusReasonsCommand;
        StatusReasonContainer.DeleteCommand = ViewModel.DeleteStatusReasonCommand;
        // This two-way binding writes typed comments into the model and shows model changes in the
        // entry.
        this.Bind(ViewModel, vm => vm.Model.Comments, v => v.CommentsContainer.EntryValue)
            .DisposeWith(disposables);

        // The backdated effective time shows the model's and writes the picked one back, so a
        // cleared time can be set again.
        EffectiveTimeContainer.EntryName = AppResources.EffectiveTime;
        this.Bind(ViewModel, vm => vm.Model.EffectiveTime, v => v.EffectiveTimeContainer.EntryValue)
            .DisposeWith(disposables);
    }
    
    /// <summary>
    /// Setting the time to null also hides the delete button through the EffectiveTime stream, and
    /// the binding clears the entry.
    /// </summary>
    private void DoClearEffectiveTime()
    {
        if (ViewModel?.Model == null)
            return;
        
        ViewModel.Model.EffectiveTime = null;
    }
    
    /// <summary>
    /// Called once from the constructor; each handler reads the current view model when clicked, so
    /// attaching another view model adds no handler.
    /// </summary>
    private void ConfigureActivitiesSection()
    {
        AddActivityLayout.Click += delegate { ViewModel?.AddActivityCommand.InvokeCommand(); };
    }

    private void ConfigureMaterialUsagesSection()
    {
        // This call passes true and the miscellaneous section passes false; that argument is the
        // only difference between the two Add handlers.
        AddMaterialUsageLayout.Click += delegate { ViewModel?.AddResourceUsageCommand.InvokeCommand(true); };
    }

    private void ConfigureMiscellaneousUsagesSection()
    {
        AddMiscellaneousUsageLayout.Click += delegate { ViewModel?.AddResourceUsageCommand.InvokeCommand(false); };
    }

    #endregion

    #region User Interface

    /// <summary>
    /// This refreshes every section that depends on the whole model. Activities and resource usages
    /// are also refreshed alone when their collections change.
    /// </summary>
    private void UpdateUi()
    {
        UpdateComments();
        UpdateProgress();
        UpdateEffectiveTime();
        UpdateActivities();
        UpdateResourceUsages();
    }
    
    private void UpdateStatusReason()
    {
        if (ViewModel == null)
            return;

        // All four properties are read on each StatusReason change, so the container follows the
        // model after a pick or a delete.
        StatusReasonContainer.Visibility = ViewModel.Model.IsStatusReasonAvailable
            ? Visibility.Visible
            : Visibility.Collapsed;
        StatusReasonContainer.EntryName = ViewModel.Model.StatusReasonName;
        StatusReasonContainer.EntryValue = ViewModel.Model.StatusReasonValue;
        StatusReasonContainer.DeleteButtonVisibility = ViewModel.Model.IsStatusReasonDeleteButtonVisible
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private void UpdateComments()
    {
        if (ViewModel == null)
            return;

        CommentsContainer.EntryName = ViewModel.Model.CommentsHint;
    }
    
    private void UpdateProgress()
    {
        if (ViewModel?.Model == null)
            return;

        ProgressContainer.EntryValue = ViewModel.Model.Progress;
    }
    
    private void UpdateErrorMessages()
    {
        if (ViewModel == null)
            return;

        // The container is null-checked, so a refresh that finds no ErrorContainer does nothing.
        ErrorContainer?.Refresh(ViewModel.Model.ErrorMessages);
    }
    
    private void UpdateEffectiveTime()
    {
        if (ViewModel == null)
            return;

        // The container stays hidden unless the model allows backdating, even when EffectiveTime
        // has a value.
        EffectiveTimeContainer.Visibility = ViewModel.Model.IsBackdatingEnabled
            ? Visibility.Visible
            : Visibility.Collapsed;
        // The command is reassigned on every refresh, but it is the same instance created in the
        // constructor.
        EffectiveTimeContainer.DeleteCommand = ClearEffectiveTimeCommand;
    }
    
    private void UpdateActivities()
    {
        if (ViewModel?.Model == null)
            return;

        // Rows are cleared first because every refresh rebuilds them all, which keeps rows from
        // being duplicated. When creation is not allowed, the list stays empty and the section is
        // hidden.
        ActivitiesContainer.Items.Clear();
        
        if (ViewModel.Model.CanCreateActivity)
        {
            ActivitiesSection.Visibility = Visibility.Visible;
            
            // ToList takes a snapshot, so the loop does not enumerate the live collection.
            foreach (var activityModel in ViewModel.Model.Activities.Items.ToList())
            {
                var activityLayout = new UpdateActivityLayout(activityModel);

                // Each handler captures its own activityModel, so a row's buttons act on that
                // row's Uuid. ViewModel is read when the button is clicked.
                activityLayout.DetailsButton.Click += delegate
                {
                    ViewModel.EditActivityCommand.InvokeCommand(activityModel.Uuid);
                };

                activityLayout.DeleteButton.Click += delegate
                {
                    ViewModel.DeleteActivityCommand.InvokeCommand(activityModel.Uuid);
                };

                // The billable labor part of the row is hidden when that model reports Disabled.
                activityLayout.BillableLaborContainer.Visibility = activityModel.BillableLaborModel.Disabled
                    ? Visibility.Collapsed
                    : Visibility.Visible;
                
                ActivitiesContainer.Items.Add(activityLayout);
            }
        }
        else
        {
            ActivitiesSection.Visibility = Visibility.Collapsed;
        }
    }
    
    private void UpdateResourceUsages()
    {
        if (ViewModel?.Model == null)
            return;
        
        // Material and miscellaneous usages come from one ResourceUsages collection and are split
        // by Type into two sections.
        MaterialUsagesContainer.Items.Clear();
        
        if (ViewModel.Model.CanCreateMaterialUsage)
        {
            MaterialUsagesSection.Visibility = Visibility.Visible;
            
            // Only MaterialUsage items appear here; an item of any other type is not shown in this
            // section.
            foreach (var resourceUsageModel in ViewModel
                         .Model
                         .ResourceUsages
                         .Items
                         .Where(it => it.Type == ResourceUsageModelType.MaterialUsage)
                         .ToList())
            {
                // Each row's handlers capture that row's resourceUsageModel, so Details and Delete
                // pass its Uuid to the shared edit and delete commands.
                var resourceUsageLayout = new UpdateResourceUsageLayout(resourceUsageModel);

                resourceUsageLayout.DetailsButton.Click += delegate
                {
                    ViewModel.EditResourceUsageCommand.InvokeCommand(resourceUsageModel.Uuid);
                };

                resourceUsageLayout.DeleteButton.Click += delegate
                {
                    ViewModel.DeleteResourceUsageCommand.InvokeCommand(resourceUsageModel.Uuid);
                };
                
                MaterialUsagesContainer.Items.Add(resourceUsageLayout);
            }
        }
        else
        {
            MaterialUsagesSection.Visibility = Visibility.Collapsed;
        }
        
        // This section follows the same steps, with a separate permission flag and the
        // MiscellaneousUsage type.
        MiscellaneousUsagesContainer.Items.Clear();
        
        if (ViewModel.Model.CanCreateMiscellaneousUsage)
        {
            MiscellaneousUsagesSection.Visibility = Visibility.Visible;

            foreach (var resourceUsageModel in ViewModel
                         .Model
                         .ResourceUsages
                         .Items
                         .Where(it => it.Type == ResourceUsageModelType.MiscellaneousUsage)
                         .ToList())
            {
                var resourceUsageLayout = new UpdateResourceUsageLayout(resourceUsageModel);

                resourceUsageLayout.DetailsButton.Click += delegate
                {
                    ViewModel.EditResourceUsageCommand.InvokeCommand(resourceUsageModel.Uuid);
                };

                resourceUsageLayout.DeleteButton.Click += delegate
                {
                    ViewModel.DeleteResourceUsageCommand.InvokeCommand(resourceUsageModel.Uuid);
                };
                
                MiscellaneousUsagesContainer.Items.Add(resourceUsageLayout);
            }
        }
        else
        {
            MiscellaneousUsagesSection.Visibility = Visibility.Collapsed;
        }
    }
    
    #endregion
}
