/*
 * Shows a list of activity entities for the user to pick from, and completes an awaitable result
 * with the chosen entity's id. SetParameter fills the list and builds the title from the
 * parameter. The command logs an analytics event, closes the screen on Android phones, and then
 * completes the result. Dispose cancels the result if nothing was chosen, so callers awaiting it
 * do not hang.
 */
using System.Diagnostics.CodeAnalysis;
using DynamicData.Binding;

using ReactiveUI.SourceGenerators;

using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public sealed partial class ActivityUpdateEntityListViewModel : ViewModelWithBackStack<ActivityUpdateEntityListViewModel.Parameter, long>,
                                                                IViewModelWithEntityDetails
{
    private readonly IAnalyticsManager analyticsManager;

    [Reactive]
    private string title;

    #region IViewModel

    public override Task<long> Result => result.Task;

    #endregion

    #region ActivityUpdateEntityListViewModel

    public IObservableList<IEntityListModel> Entities => entities;

    public ActivityEntityType Type { get; private set; }

    public ReactiveCommand<long, Unit> ShowEntityDetailsCommand { get; }

    /// <summary>
    /// RunContinuationsAsynchronously keeps the awaiting caller's continuation from running inline
    /// inside TrySetResult or TrySetCanceled.
    /// </summary>
    private readonly TaskCompletionSource<long> result = new(TaskCreationOptions.RunContinuationsAsynchronously);

    private readonly SourceList<IEntityListModel> entities = new();

    public ActivityUpdateEntityListViewModel(IViewModelNavigator navigator, IAnalyticsManager analyticsManager) : base(navigator)
    {
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

        ShowEntityDetailsCommand = ReactiveCommand.CreateFromTask<long>(SelectEntityAsync);
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        // Any type other than Sr gets the work-ticket label.
        string title = parameter.Type == ActivityEntityType.Sr ? AppResources.Case : AppResources.WorkTicket;

        Title = AppResources.Select + " " + title;
        Type = parameter.Type;

        entities.AddRange(parameter.Entities);
    }

    public override void Dispose()
    {
        if (!result.Task.IsCompleted)
        {
            result.TrySetCanceled();
        }

        base.Dispose();
    }

    private async Task SelectEntityAsync(long id, CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "ActivityUpdateSelectEntity", nameof(SelectEntityAsync));

        // On Android phones the screen is closed before the result completes, so the awaiting
        // caller resumes after that navigation has finished.
        if (AppDeviceIdiom.IsAndroidPhone)
        {
            await Navigator.Close(this, null, ct);
        }

        // TrySetResult ignores any selection made after the result is already set, so only the
        // first chosen id is returned.
        result.TrySetResult(id);
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public required ActivityEntityType Type { get; init; }

        public required IList<IEntityListModel> Entities { get; init; }
    }

    #endregion
}
