/*
 * Shows the recent cases of one category and hands the user's choice back as a nullable id through
 * Result. SetParameter fills the title and the case list. The three commands share one can-execute
 * source. On Android phones each command closes the view first, and then it completes the result:
 * 0 for creating a case, the chosen id for a selection, or null for a close. Create and select
 * also record an analytics event. Disposing the view before any choice cancels the result.
 */
namespace LordaLin.Imms.ViewModels;

public sealed partial class CaseUpdateRecentCasesViewModel : ViewModelWithBackStack<
	CaseUpdateRecentCasesViewModel.Parameter,
	long?
> {
	
	private readonly IAnalyticsManager analyticsManager;
	/// <summary>
	/// RunContinuationsAsynchronously keeps code awaiting Result from running inline inside the
	/// command that completes it. TrySetResult lets only the first completion count and ignores the
	/// later ones.
	/// </summary>
	private readonly TaskCompletionSource<long?> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
	
	[Reactive]
	private string? title;
	
	public override Task<long?> Result => result.Task;
	
	public IObservableList<RecentCaseListModel> Cases => cases;
	
	public string CategoryName { get; private set; } = default!;
	
	public ReactiveCommand<Unit, Unit> CreateCaseCommand { get; }
	public ReactiveCommand<long, Unit> SelectCaseCommand { get; }
	public ReactiveCommand<Unit, Unit> CloseCommand { get; }
	
	private readonly SourceList<RecentCaseListModel> cases = new();
	/// <summary>
	/// One can-execute source passed to all three commands.
	/// </summary>
	private readonly BehaviorSubject<bool> canExecuteCommands = new(true);
	
	public CaseUpdateRecentCasesViewModel(
		IViewModelNavigator navigator,
		IAnalyticsManager analyticsManager)
		: base(navigator) {
		
		ArgumentNullException.ThrowIfNull(analyticsManager);
		this.analyticsManager = analyticsManager;
		
		CreateCaseCommand
			= LockableReactiveCommand.CreateFromLockableTask(CreateCaseAsync, canExecuteCommands);
		SelectCaseCommand
			= LockableReactiveCommand.CreateFromLockableTask<long>(SelectCaseAsync, canExecuteCommands);
		CloseCommand
			= LockableReactiveCommand.CreateFromLockableTask(DoCloseWindowAsync, canExecuteCommands);
		
	}
	
	public override void SetParameter(Parameter parameter) {
		
		base.SetParameter(parameter);
		
		CategoryName = parameter.CategoryName;
		// Puts the category name between the Recent and Cases resource strings.
		Title = $"{AppResources.Recent} {parameter.CategoryName} {AppResources.Cases}";
		
		cases.AddRange(parameter.Cases);
		
	}
	
	public override void Dispose() {
		
		// Cancels a Result that is still pending, so a caller awaiting it is not left waiting
		// after the view is gone.
		if (!result.Task.IsCompleted) {
			result.TrySetCanceled();
		}
		
		base.Dispose();
		
	}
	
	private async Task CreateCaseAsync(CancellationToken ct = default) {
		
		await analyticsManager.Add(
			GetType(),
			"CaseUpdateRecentCasesCreateCase",
			nameof(CreateCaseAsync)
		);
		
		if (AppDeviceIdiom.IsAndroidPhone) {
			await Navigator.Close(this, ct : ct);
		}
		
		// 0 is the value this view returns for the create-case choice, which keeps it apart from
		// null for a plain close.
		result.TrySetResult(0);
		
	}
	
	private async Task SelectCaseAsync(long id, CancellationToken ct = default) {
		
		await analyticsManager.Add(
			GetType(),
			"CaseUpdateRecentCasesSelectCase",
			nameof(SelectCaseAsync)
		);
		
		if (AppDeviceIdiom.IsAndroidPhone) {
			await Navigator.Close(this, ct : ct);
		}
		
		result.TrySetResult(id);
		
	}
	
	private async Task DoCloseWindowAsync(CancellationToken ct = default) {
		
		if (AppDeviceIdiom.IsAndroidPhone) {
			await Navigator.Close(this, ct : ct);
		}
		
		// null marks a close with no case chosen.
		result.TrySetResult(null);
		
	}
	
	public sealed class Parameter : ViewModelBackStackParameter {
		
		public required string CategoryName { get; init; }
		public required IList<RecentCaseListModel> Cases { get; init; }
		
	}
	
}
