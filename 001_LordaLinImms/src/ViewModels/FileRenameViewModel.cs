/*
 * Lets the user rename a file and returns the new name through Result. SetParameter must run
 * before Initialize, because Initialize builds the model from the stored fileName. DoSaveAsync
 * restores the original extension if needed, validates, and records analytics that say whether
 * errors occurred. On success it completes Result with the new name and closes the view. Dispose
 * completes Result with null if no name was saved, so waiters are released either way.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Reactive;
using LordaLin.Imms.Models;
using System.IO;
using System;
using System.Linq;
using LordaLin.Imms.Utilities;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using static LordaLin.Imms.Utilities.FuncDecorator;

namespace LordaLin.Imms.ViewModels;

public sealed partial class FileRenameViewModel : FormViewModel<FileRenameViewModel.Parameter>, IViewModelWithResult<string?> {
	private string? fileName;

	[Reactive]
	private FileRenameModel model;

	/// <summary>
	/// RunContinuationsAsynchronously keeps awaiting code from running inline inside TrySetResult.
	/// </summary>
	private readonly TaskCompletionSource<string?> result = new(TaskCreationOptions.RunContinuationsAsynchronously);

	public Task<string?> Result => result.Task;

	public ReactiveCommand<Unit, Unit> SaveCommand { get; }

	public ReactiveCommand<Unit, Unit> CloseCommand { get; }

	public FileRenameViewModel(IViewModelNavigator navigator, IAnalyticsManager analyticsManager, IMessagePresenter messagePresenter) : base(navigator, analyticsManager, messagePresenter) {
		SaveCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoSaveAsync));
		CloseCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoCloseAsync));
	}

	public override Task Initialize(CancellationToken ct = default) {
		Model = new FileRenameModel {
			FileName = fileName,
			OriginalFileExtension = fileName?.IndexOfAny(Path.GetInvalidFileNameChars()) is null or < 0 ? Path.GetExtension(fileName) : null
		};
		return Task.CompletedTask;
	}

	public override void Dispose() {
		Model?.Dispose();
		// This is a no-op when DoSaveAsync has already set the name.
		result.TrySetResult(null);
		base.Dispose();
	}

	public override void SetParameter(Parameter parameter) {
		base.SetParameter(parameter);
		fileName = parameter.FileName;
	}

	protected override bool IsFormDirty() => Model.IsModified;

	private async Task DoSaveAsync(CancellationToken ct = default) {
		Model.RestoreOriginalExtensionIfNeeded();
		bool modelHasErrors = Model.ValidateModel().Any();
		Dictionary<string, string> analyticsDictionary = new() {
			{ "FileRenameModelHadErrors", modelHasErrors ? AppResources.YesInternal : AppResources.NoInternal }
		};
		await AnalyticsManager.Add(GetType(), "SaveFileRenameView", eventProperties: analyticsDictionary);
		// With errors the view stays open, but the analytics event has already been sent.
		if (modelHasErrors) {
			return;
		}
		// Result is completed before closing, so the caller gets the name even though the form is
		// modified.
		result.TrySetResult(Model.FileName);
		Logger.LogInformation("Old file name: {OldFileName}, new file name: {FileName}", fileName, Model.FileName);
		await CloseIfNotDirty(overrideCheck: true, ct: ct);
	}

	private async Task DoCloseAsync(CancellationToken ct = default) {
		await AnalyticsManager.Add(GetType(), "CloseFileRenameView");
		// Result stays pending here until Dispose sets it to null.
		await CloseIfNotDirty(ct: ct);
	}

	public sealed class Parameter : ViewModelBackStackParameter {
		public string? FileName { get; init; }
	}
}
