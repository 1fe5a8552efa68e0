/*
 * Lets the user either create a new case or pick an existing one, and reports the choice through
 * Result. Result holds 0 for a new case, the chosen case's Id for a selection, and null when the
 * view is disposed without a choice. The model is taken as given from the navigation parameter.
 */
using System;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class FollowupCaseViewModel : ViewModelWithBackStack<FollowupCaseViewModel.Parameter> {
	private readonly IAnalyticsManager analyticsManager;

	[Reactive]
	private FollowupCaseModel model;

	private readonly TaskCompletionSource<long?> result = new(TaskCreationOptions.RunContinuationsAsynchronously);

	public Task<long?> Result => result.Task;

	public ReactiveCommand<Unit, Unit> CreateCaseCommand { get; }

	public ReactiveCommand<TaskCaseListModel, Unit> SelectCaseCommand { get; }

	public FollowupCaseViewModel(IViewModelNavigator navigator, IAnalyticsManager analyticsManager) : base(navigator) {
		this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
		CreateCaseCommand = ReactiveCommand.CreateFromTask(CreateCaseAsync);
		SelectCaseCommand = ReactiveCommand.CreateFromTask<TaskCaseListModel>(SelectCaseAsync);
	}

	public override void SetParameter(Parameter parameter) {
		base.SetParameter(parameter);
		Model = parameter.Model;
	}

	public override void Dispose() {
		// A result already set by a command is left unchanged.
		if (!result.Task.IsCompleted) {
			result.TrySetResult(null);
		}
		base.Dispose();
	}

	private async Task CreateCaseAsync(CancellationToken ct = default) {
		await analyticsManager.Add(GetType(), "FollowUpCaseViewCreateCase");
		// A result of 0 marks the request for a new case rather than an existing id.
		result.SetResult(0);
		await Navigator.Close(this, ct: ct);
	}

	private async Task SelectCaseAsync(TaskCaseListModel model, CancellationToken ct = default) {
		// Analytics receive the case's SyncId, while Result receives its Id.
		await analyticsManager.Add(GetType(), "FollowUpCaseViewSelectCase", eventProperties: AnalyticsEventProperties.WithId(model.SyncId));
		result.SetResult(model.Id);
		await Navigator.Close(this, ct: ct);
	}

	public sealed class Parameter : ViewModelBackStackParameter {
		public FollowupCaseModel Model { get; set; }
	}
}
