/*
 * Runs a signature form whose SignatureModel comes from the navigation Parameter, and hands the
 * signed model back through the Result task. Saving runs the optional SavePreAction, then
 * validates the model. If validation reports errors, the captured bitmap is dropped and Result
 * stays pending; otherwise Result completes and the window closes. Disposing cancels a Result that
 * was never completed, which releases anyone awaiting it.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using System.Reactive.Disposables.Fluent;

namespace LordaLin.Imms.ViewModels;

public sealed partial class SignatureViewModel : FormViewModel<SignatureViewModel.Parameter>, IViewModelWithResult<SignatureModel>
{
    public IFileManager FileManager { get; }

    [Reactive]
    SignatureModel model;

    /// <summary>
    /// Code awaiting Result resumes asynchronously, not inline inside the SetResult call during
    /// SaveFormAsync.
    /// </summary>
    readonly TaskCompletionSource<SignatureModel> result = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public Task<SignatureModel> Result => result.Task;

    public Func<Task>? SavePreAction { get; set; }
    public ReactiveCommand<Unit, Unit> SaveFormCommand { get; }

    public SignatureViewModel(IFileManager fileManager, IViewModelNavigator navigator, IAnalyticsManager analyticsManager, IMessagePresenter messagePresenter) : base(navigator, analyticsManager, messagePresenter)
    {
        FileManager = fileManager ?? throw new global::System.ArgumentNullException(nameof(fileManager));

        SaveFormCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(SaveFormAsync));
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        // Model is only assigned here, so this must run before IsFormDirty or SaveFormAsync reads
        // it.
        Model = parameter.Model;
    }

    public override void Dispose()
    {
        // If a save already completed Result, TrySetCanceled does nothing.
        result.TrySetCanceled();

        base.Dispose();
    }

    protected override bool IsFormDirty() => Model.HasChanges;

    public async Task SaveFormAsync(CancellationToken ct = default)
    {
        // Don't remove this call to the PreAction method
        // There are places like the appointments page that dynamically builds a custom signing media and so it
        // has to do something before giving the signing result back.
        if (SavePreAction is not null)
        {
            await SavePreAction();
        }

        // Validation comes after the pre-action, so whatever the pre-action puts on the model is
        // checked too.
        if (Model.ValidateModel().Any())
        {
            DisposeCapturedBitmap();

            return;
        }

        result.SetResult(Model);

        await DoCloseWindow(ct);
    }

    void DisposeCapturedBitmap()
    {
        var bitmap = Model.Bitmap;

        if (bitmap is null)
        {
            return;
        }

        // Model.Bitmap is cleared before disposal so the model never holds a disposed stream.
        Model.Bitmap = null;
        DisposeBitmap(bitmap);
    }

    static void DisposeBitmap(Stream bitmap)
    {
        bitmap.Dispose();
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public required SignatureModel Model { get; set; }
    }
}
