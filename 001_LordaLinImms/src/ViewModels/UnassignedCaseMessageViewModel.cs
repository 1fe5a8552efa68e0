/*
 * Shows a message about a case with no assigned user and reports the user's choice through Result:
 * assign to me, assign to others, or continue unassigned. Each command records the choice in
 * analytics, stores it in resultValue and asks the navigator to close this view model. Result is
 * completed only in Dispose, from the stored value. If the view is disposed before any button is
 * used, Result yields ContinueUnassigned, the initial value.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class UnassignedCaseMessageViewModel :
	ViewModel,
	IViewModel<UnassignedCaseMessageViewModel.Parameter, UnassignedCaseOptions>
{
	private readonly IViewModelNavigator navigator;
	private readonly IAnalyticsManager analyticsManager;

	[Reactive]
	private string messageText = null!;

	/// <summary>
	/// This stays the answer when the user dismisses the view without pressing a button.
	/// </summary>
	private UnassignedCaseOptions resultValue = UnassignedCaseOptions.ContinueUnassigned;
	private readonly TaskCompletionSource<UnassignedCaseOptions> result =
		new(TaskCreationOptions.RunContinuationsAsynchronously);

	public Task<UnassignedCaseOptions> Result => result.Task;
	public ReactiveCommand<Unit, bool> AssignToMeCommand { get; }
	public ReactiveCommand<Unit, bool> AssignToOthersCommand { get; }
	public ReactiveCommand<Unit, bool> ContinueUnassignedCommand { get; }

	public string Title { get; private set; } = null!;
	public bool DisplayAssignToMeButton { get; private set; }
	public bool DisplayAssignToOtherButton { get; private set; }

	public UnassignedCaseMessageViewModel(IViewModelNavigator navigator, IAnalyticsManager analyticsManager)
	{
		this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
		this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

		AssignToMeCommand = ReactiveCommand.CreateFromTask(FuncDecorator.MemoizeTask(DoAssignToMeAsync));
		AssignToOthersCommand = ReactiveCommand.CreateFromTask(FuncDecorator.MemoizeTask(DoAssignToOthersAsync));
		ContinueUnassignedCommand = ReactiveCommand.CreateFromTask(FuncDecorator.MemoizeTask(DoContinueUnassignedAsync));
	}

	public void SetParameter(Parameter parameter)
	{
		// The title is the same fixed resource for every parameter, and only the message and
		// button visibility come from the caller.
		Title = AppResources.AssignedToUserMissing;
		MessageText = parameter.MessageText;
		DisplayAssignToMeButton = parameter.DisplayAssignToMeButton;
		DisplayAssignToOtherButton = parameter.DisplayAssignToOthersButton;
	}

	public override void Dispose()
	{
		// Result is set here, so a caller awaiting it resumes only after disposal. TrySetResult
		// ignores any later Dispose calls.
		result.TrySetResult(resultValue);

		base.Dispose();
	}

	private async Task<bool> DoAssignToMeAsync(CancellationToken ct)
	{
		DoRecordUserChoiceAnalyticsAsync(AppResources.AssignToMe);

		// The choice is stored before closing, so it is already in place if closing leads to
		// Dispose.
		resultValue = UnassignedCaseOptions.AssignMe;

		await navigator.Close(this, ct: ct);

		return true;
	}

	private async Task<bool> DoAssignToOthersAsync(CancellationToken ct)
	{
		DoRecordUserChoiceAnalyticsAsync(AppResources.AssignToOthers);

		resultValue = UnassignedCaseOptions.AssignOthers;

		await navigator.Close(this, ct: ct);

		return true;
	}

	private async Task<bool> DoContinueUnassignedAsync(CancellationToken ct)
	{
		DoRecordUserChoiceAnalyticsAsync(AppResources.ContinueUnassigned);

		resultValue = UnassignedCaseOptions.ContinueUnassigned;

		await navigator.Close(this, ct: ct);

		return true;
	}

	/// <summary>
	/// Despite its name this runs synchronously and only starts the analytics call without awaiting
	/// it. The call sends the chosen label together with the message text shown.
	/// </summary>
	private void DoRecordUserChoiceAnalyticsAsync(string resultText)
	{
		// For analytics tracking
		var properties = new Dictionary<string, string>
		{
			{ "UnassignedCaseMessageViewResult", resultText },
			{ "UnassignedCaseMessageViewConfirmationMessage", MessageText }
		};
		analyticsManager.Add(GetType(), "UnassignedCaseMessageViewClose", nameof(DoRecordUserChoiceAnalyticsAsync), properties).RunAndForget(false);
	}

	public class Parameter
	{
		public string MessageText { get; init; } = null!;
		public bool DisplayAssignToMeButton { get; init; }
		public bool DisplayAssignToOthersButton { get; init; }
	}
}
