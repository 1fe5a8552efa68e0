/*
 * Offers copy or clear actions for a form and reports the chosen action through Result. Copy and
 * Clear each record their action and then close the view. The result task completes only in
 * Dispose, with the recorded action. If the view closes without a choice, the result is null.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Threading.Tasks;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public partial class FormDataActionsViewModel : ViewModelWithBackStack<FormDataActionsViewModel.Parameter, FormDataActionsViewModel.FormAction?>
{
	private readonly IAnalyticsManager analyticsManager;
	/// <summary>
	/// Continuations run asynchronously, so code awaiting Result does not execute inline inside
	/// Dispose.
	/// </summary>
	private readonly TaskCompletionSource<FormAction?> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
	private FormAction? resultFormAction;

	[Reactive]
	private EntityBaseFormModel? model;

	public FormDataActionsViewModel(
		IViewModelNavigator navigator,
		IAnalyticsManager analyticsManager) : base(navigator)
	{
		this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

		this.CopyCommand = ReactiveCommand.CreateFromTask(this.CopyAsync);
		this.ClearCommand = ReactiveCommand.CreateFromTask(this.ClearAsync);
		this.CloseWindowCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(new Func<CancellationToken, Task>(this.DoCloseWindowAsync)));
	}

	public override Task<FormAction?> Result => this.result.Task;

	public override void SetParameter(Parameter parameter)
	{
		base.SetParameter(parameter);

		Model = parameter.Model;
	}

	public ReactiveCommand<Unit, Unit> CopyCommand { get; }
	public ReactiveCommand<Unit, Unit> ClearCommand { get; }
	public ReactiveCommand<Unit, Unit> CloseWindowCommand { get; }

	public override void Dispose()
	{
		// TrySetResult makes repeated Dispose calls harmless; only the first one sets the value.
		this.result.TrySetResult(this.resultFormAction);
		base.Dispose();
	}

	public sealed class Parameter : ViewModelBackStackParameter
	{
		public EntityBaseFormModel Model { get; set; }
	}

	private async Task CopyAsync(CancellationToken ct = default)
	{
		await this.analyticsManager.Add(this.GetType(), "FormDataActionsViewCopy", nameof(CopyAsync), AnalyticsEventProperties.WithId(Model?.Id));

		await DoSaveAsync(FormAction.Copy, ct);
	}

	private async Task ClearAsync(CancellationToken ct = default)
	{
		await this.analyticsManager.Add(this.GetType(), "FormDataActionsViewClear", nameof(ClearAsync));

		await DoSaveAsync(FormAction.Clear, ct);
	}

	private async Task DoSaveAsync(FormAction formAction, CancellationToken ct)
	{
		// Stored before closing so the value is in place whenever Dispose completes the result.
		this.resultFormAction = formAction;

		await DoCloseWindowAsync(ct);
	}

	private Task DoCloseWindowAsync(CancellationToken ct = default)
	{
		// The phone check here is IsAndroidPhone, while FormCasesViewModel uses IsPhone, so the
		// two views differ on non-Android phones.
		if (AppDeviceIdiom.IsAndroidPhone || !CanGoBack)
			return Navigator.Close(this, null, ct);

		GoBackCommand.InvokeCommand();

		return Task.CompletedTask;
	}

	/// <summary>
	/// Explicit numeric values; Copy is 0 and Clear is 1.
	/// </summary>
	public enum FormAction
	{
		Copy = 0,
		Clear = 1,
	}
}
