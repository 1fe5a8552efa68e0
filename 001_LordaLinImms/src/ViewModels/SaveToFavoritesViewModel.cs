/*
 * Lets the user enter a name for a favorite and hands that name back through Result. SetParameter
 * stores the incoming name, Initialize wraps it in a FavoriteScreenModel, and Save stays enabled
 * only while that model exists and its name is not blank. Saving validates the model, logs an
 * analytics event, completes Result with the name and then tries to close. Closing without saving,
 * or disposing, leaves Result completed with null.
 */
namespace LordaLin.Imms.ViewModels;

public partial class SaveToFavoritesViewModel :
    FormViewModel<SaveToFavoritesViewModel.Parameter>,
    IViewModelWithResult<string>
{
    [Reactive] private FavoriteScreenModel model = null!;
    /// <summary>
    /// RunContinuationsAsynchronously keeps a caller's continuation from running inline on the
    /// thread that completes the result, such as inside the save command.
    /// </summary>
    private readonly TaskCompletionSource<string?> result = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public Task<string?> Result => result.Task;

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public string Name { get; init; }
    }

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public SaveToFavoritesViewModel(
        IViewModelNavigator navigator,
        IAnalyticsManager analyticsManager,
        IMessagePresenter messagePresenter)
        : base(navigator, analyticsManager, messagePresenter)
    {
        SaveCommand = ReactiveCommand.CreateFromTask(
            FuncDecorator.SynchronizedTaskNoWait(DoSaveAsync),
            CanExecuteSaveFavorite());

        CloseCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoCloseAsync));
    }

    private string name;

    public override Task Initialize(CancellationToken ct = default)
    {
        Model = new FavoriteScreenModel
        {
            Name = name,
        };

        return Task.CompletedTask;
    }

    public override void Dispose()
    {
        Model?.Dispose();

        // TrySetResult does nothing if saving already completed the result. Awaiting callers
        // therefore receive either the saved name or null.
        result.TrySetResult(null);

        base.Dispose();
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        // This must run before Initialize, which copies the stored name into the new model.
        this.name = parameter.Name;
    }

    protected override bool IsFormDirty() => Model.IsModified;

    private async Task DoSaveAsync(CancellationToken ct = default)
    {
        var modelHasErrors = Model.ValidateModel().Any();

        var analyticsData = new Dictionary<string, string>
        {
            ["ScreenRenameModelHadErrors"] = modelHasErrors ? AppResources.YesInternal : AppResources.NoInternal,
        };

        await AnalyticsManager.Add(GetType(), "SaveScreenRenameView", nameof(DoSaveAsync), analyticsData);

        // With validation errors, Result stays pending and the view stays open.
        if (modelHasErrors)
        {
            return;
        }

        // Result is completed before the close attempt, so the caller gets the name whatever
        // CloseIfNotDirty then decides.
        result.SetResult(Model.Name);

        await CloseIfNotDirty(null, true, ct);
    }

    private async Task DoCloseAsync(CancellationToken ct = default)
    {
        await AnalyticsManager.Add(GetType(), "CloseScreenRenameView", nameof(DoCloseAsync));
        await CloseIfNotDirty(null, false, ct);
    }

    /// <summary>
    /// Watches both Model and Model.Name. For example, a name of "   " yields false and disables
    /// Save.
    /// </summary>
    private IObservable<bool> CanExecuteSaveFavorite() =>
        this.WhenAnyValue(x => x.Model, x => x.Model.Name, (FavoriteScreenModel? model, string favoriteName) =>
            model is not null &&
            !string.IsNullOrWhiteSpace(favoriteName));
}
