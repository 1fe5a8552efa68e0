/*
 * Lets the user pick another saved session or a new one, and hands that choice back through an
 * awaitable result. Initialize fills the observable list, the switch command records the pick and
 * then closes the view, and Dispose completes the result with the recorded pick, or with null when
 * none was made.
 */
using DynamicData;

using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

using System;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.ViewModels
{
	public sealed class SwitchSessionPickerViewModel : ViewModelWithBackStack<ViewModelBackStackParameter, SwitchSessionPickerModel>
	{
		/// <summary>
		/// Running continuations asynchronously keeps code awaiting Result from running inline
		/// inside Dispose when the result is set.
		/// </summary>
		private readonly TaskCompletionSource<SwitchSessionPickerModel> result = new TaskCompletionSource<SwitchSessionPickerModel>(TaskCreationOptions.RunContinuationsAsynchronously);
		private readonly SourceList<SwitchSessionPickerModel> models = new SourceList<SwitchSessionPickerModel>();
		private readonly IHasUserSession hasUserSession;
		/// <summary>
		/// Stays null unless the switch command ran.
		/// </summary>
		private SwitchSessionPickerModel? selectedModel;

		public override Task<SwitchSessionPickerModel?> Result => result.Task;

		public IObservableList<SwitchSessionPickerModel> Models => models;

		public ReactiveUI.ReactiveCommand<Unit, Unit> CloseWindowCommand { get; }
		public ReactiveUI.ReactiveCommand<SwitchSessionPickerModel, Unit> SwitchSessionCommand { get; }

		public SwitchSessionPickerViewModel(IViewModelNavigator navigator, IHasUserSession hasUserSession) : base(navigator)
		{
			this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
			CloseWindowCommand = ReactiveUI.ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoCloseWindowCommandAsync));
			SwitchSessionCommand = ReactiveUI.ReactiveCommand.CreateFromTask<SwitchSessionPickerModel>(DoSwitchSessionCommandAsync);
		}

		public override Task Initialize(CancellationToken ct = default)
		{
			var currentUserSession = hasUserSession.UserSession;
			var list = new System.Collections.Generic.List<SwitchSessionPickerModel>
			{
				SwitchSessionPickerModel.NewSession
			};

			// The NewSession entry stays first; after it come the other sessions, without the
			// current one (matched by Id), sorted by server URI ignoring case.
			list.AddRange(
				hasUserSession.UserProfile.Sessions.Where(userSession => currentUserSession.Id != userSession.Id)
				.Select(userSession => new SwitchSessionPickerModel(userSession))
				.OrderBy(model => model.ServerUri, StringComparer.OrdinalIgnoreCase));

			models.Set(list);
			return base.Initialize(ct);
		}

		public override void Dispose()
		{
			// TrySetResult makes a second Dispose harmless, since the first completion wins.
			result.TrySetResult(selectedModel);
			base.Dispose();
		}

		private Task DoCloseWindowCommandAsync(CancellationToken ct = default) => DoCloseAsync(ct);

		private Task DoSwitchSessionCommandAsync(SwitchSessionPickerModel model, CancellationToken ct = default)
		{
			selectedModel = model;
			return DoCloseAsync(ct);
		}

		private Task DoCloseAsync(CancellationToken ct)
		{
			// On Android phone,there is no CanGoBack
			if (AppDeviceIdiom.IsAndroidPhone || !CanGoBack)
			{
				return Navigator.Close(this, null, ct);
			}

			// The back command is only fired, not awaited, so this returns an already completed
			// task.
			GoBackCommand.InvokeCommand(Unit.Default);

			return Task.CompletedTask;
		}
	}
}
