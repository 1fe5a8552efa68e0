/*
 * Connects a modal form window for creating a device comment to its view model. When a view model
 * is set, it subscribes to the view model's error messages, its Model and its CanSave flag. Each
 * subscription is moved to the UI thread and disposed with the supplied set. The comment text is
 * bound both ways to Model.Comment, with a length cap, and the form's save and close actions run
 * the view model's commands. Each time a non-null model arrives, the files section is rebuilt from
 * that model's files and file errors.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;
using DynamicData.Binding;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = "DeviceCommentCreateWindow", Modal = true)]
public partial class DeviceCommentCreateWindow : BaseFormWindow<DeviceCommentCreateViewModel>
{
    public DeviceCommentCreateWindow()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // Connect emits on every change to the error list, and the handler rereads the whole list
        // instead of applying the individual change.
        ViewModel
            ?.ErrorMessages
            .Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateErrorMessages())
            .DisposeWith(disposables);

        ViewModel
            ?.WhenAnyValue(vm => vm.Model)
            .Where(model => model != null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateUi(disposables))
            .DisposeWith(disposables);

        ViewModel
            ?.WhenAnyValue(vm => vm.CanSave)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(canSave => FormActionsLayout.SaveButton.IsEnabled = canSave)
            .DisposeWith(disposables);

        // The subscriptions above use null-conditional access and are skipped when there is no
        // view model. The direct bindings below need a non-null one.
        if(ViewModel == null)
        {
            return;
        }

        DescriptionContainer.EntryValueLayout.SetMaxLength(BaseUpdateModel.DescriptionMaxLength);
        this.Bind(ViewModel, vm => vm.Model.Comment, v => v.DescriptionContainer.EntryValue).DisposeWith(disposables);
        FormActionsLayout.SaveCommand = ViewModel.CreateCommentCommand;
        FormActionsLayout.CloseCommand = ViewModel.CloseIfNotDirtyCommand;
    }

    private void UpdateUi(CompositeDisposable disposables)
    {
        if(ViewModel?.Model == null)
        {
            return;
        }

        // Clearing first keeps exactly one files layout when a new model replaces the old one.
        FilesSection.Children.Clear();
        FilesSection.Children.Add(
            new UpdateFilesLayout(
                ViewModel.FormFileManager,
                ViewModel.Model.Files,
                disposables,
                ViewModel.Model.FileErrors));
    }

    private void UpdateErrorMessages()
    {
        if (ViewModel == null)
        {
            return;
        }

        ErrorContainer?.Refresh(ViewModel.ErrorMessages.Items.ToList());
        // Scrolls to the end after every change that leaves at least one error, including
        // removals.
        if (ViewModel.ErrorMessages.Items.Any())
        {
            ScrollViewer.ScrollToBottom();
        }
    }
}
