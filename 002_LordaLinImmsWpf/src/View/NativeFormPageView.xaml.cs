/*
 * Builds one page of a native entry form from the view model's Model and keeps its error list
 * current. Whenever Model becomes non-null, the form fields are rebuilt, and on the last page an
 * additional-data layout is appended when the model says it is visible. A second subscription
 * refreshes the errors and scrolls to the end when any exist. These subscriptions are held by the
 * view's own disposable set, not the per-view-model one, so they last until Dispose.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.View.Extensions;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

public sealed partial class NativeFormPageView
{
    /// <summary>
    /// Also passed to AddFormFields, so subscriptions made by the generated fields end here too.
    /// </summary>
    private readonly CompositeDisposable compositeDisposables = new();

    public NativeFormPageView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel is not {} viewModel)
        {
            return;
        }
        
        // Null models are filtered out because UpdateUi reads the model's details.
        viewModel.WhenAnyValue(vm => vm.Model)
            .Where(model => model != null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUi)
            .DisposeWith(compositeDisposables);
        
        // The property chain re-emits when Model or its ErrorMessages changes; the value is
        // ignored and UpdateErrorMessages rereads it from the view model.
        viewModel.WhenAnyValue(vm => vm.Model.ErrorMessages)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(it => UpdateErrorMessages())
            .DisposeWith(compositeDisposables);
    }

    public override void Dispose()
    {
        // The view's own subscriptions are released before the base class tears down.
        compositeDisposables.Dispose();
        base.Dispose();
    }

    private void UpdateUi(EntityNativeFormModel model)
    {
        if (ViewModel == null) return;
        
        RefreshFormFields(model);
        // The additional-data layout is added only when both the last-page check and the
        // visibility flag hold.
        if (ViewModel.IsLastPage() && ViewModel.Model.IsAdditionalDataVisible)
        {
            AddAdditionalDataLayout();
        }
    }

    private void RefreshFormFields(EntityNativeFormModel model)
    {
        if (ViewModel == null) return;

        // CreateCase handles case creation from custom fields, and the last argument lets the
        // fields trigger a full rebuild through UpdateUi with the same model.
        FormFieldsContainer.AddFormFields(model.EntityDetails, ViewModel.CustomFieldFileManager, ViewModel.AutoCompleteProvider,
            ViewModel.PageGroups(), model.GroupTypeMap, CreateCase, compositeDisposables, ViewModel.DisplayType, () => UpdateUi(model));
    }

    private void AddAdditionalDataLayout()
    {
        if (ViewModel == null) return;

        var layout = new AdditionalFormDataLayout(ViewModel);
        FormFieldsContainer.Children.Add(layout);
    }

    private void UpdateErrorMessages()
    {
        if (ViewModel == null) return;

        ErrorContainer?.Refresh(ViewModel.Model.ErrorMessages);
        // With no errors, the scroll position is left unchanged.
        if (ViewModel.Model.ErrorMessages.Any())
        {
            ScrollViewer.ScrollToBottom();
        }
    }

    private void CreateCase(CustomField customField)
    {
        // The task is started without being awaited, so this returns at once; nothing runs when
        // ViewModel is null.
        ViewModel?.CreateCaseAsync(customField).RunAndForget();
    }
}
