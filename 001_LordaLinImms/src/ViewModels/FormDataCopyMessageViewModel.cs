/*
 * Shows a copy-data prompt and returns the user's choice among Cancel, Copy and DoNotShow. Each
 * command stores its option in resultValue and closes the view through the navigator. Result
 * completes in Dispose with whatever was stored.
 */
using System.Reactive;
using System.Threading.Tasks;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public sealed class FormDataCopyMessageViewModel : ViewModel, IViewModelWithResult<FormDataCopyOptions>
{
	private readonly IViewModelNavigator navigator;
	private readonly TaskCompletionSource<FormDataCopyOptions> result = new(TaskCreationOptions.RunContinuationsAsynchronously);

	/// <summary>
	/// Holds the enum's default value until a command runs. That default is what Result yields if
	/// the view is disposed without any button being pressed.
	/// </summary>
	private FormDataCopyOptions resultValue;

	public FormDataCopyMessageViewModel(IViewModelNavigator navigator)
	{
		this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));

		this.CancelCommand = ReactiveCommand.CreateFromTask(FuncDecorator.MemoizeTask(new Func<CancellationToken, Task<bool>>(this.CancelAsync)));
		this.CopyCommand = ReactiveCommand.CreateFromTask(FuncDecorator.MemoizeTask(new Func<CancellationToken, Task<bool>>(this.CopyAsync)));
		this.DoNotShowCommand = ReactiveCommand.CreateFromTask(FuncDecorator.MemoizeTask(new Func<CancellationToken, Task<bool>>(this.DoNotShowAsync)));
	}

	public Task<FormDataCopyOptions> Result => this.result.Task;

	public ReactiveCommand<Unit, bool> CancelCommand { get; }

	public ReactiveCommand<Unit, bool> CopyCommand { get; }

	public ReactiveCommand<Unit, bool> DoNotShowCommand { get; }

	public static string MessageText => AppResources.CopyingAValueFromPreviousForm;

	public static string Title => AppResources.CopyData;

	public override void Dispose()
	{
		// Completes the result once; later Dispose calls leave it unchanged.
		this.result.TrySetResult(this.resultValue);
		base.Dispose();
	}

	private async Task<bool> CancelAsync(CancellationToken ct)
	{
		// Set before Close so the choice is recorded before disposal can complete the result.
		this.resultValue = FormDataCopyOptions.Cancel;
		await this.navigator.Close(this, null, ct);

		return true;
	}

	private async Task<bool> CopyAsync(CancellationToken ct)
	{
		this.resultValue = FormDataCopyOptions.Copy;
		await this.navigator.Close(this, null, ct);

		return true;
	}

	private async Task<bool> DoNotShowAsync(CancellationToken ct)
	{
		this.resultValue = FormDataCopyOptions.DoNotShow;
		await this.navigator.Close(this, null, ct);

		return true;
	}
}
