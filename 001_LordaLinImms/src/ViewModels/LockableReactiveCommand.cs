using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using Splat;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Creates ReactiveCommands that cannot execute while the app's command lock is held
/// (IReactiveCommandLockProvider.Locked: a newly created view-model has not appeared yet).
/// CreateFromLockableTask also closes the gate it is given while its task runs, so neither that
/// command nor any other sharing the gate runs again until the task has ended.
/// </summary>
public static class LockableReactiveCommand
{
	public static ReactiveCommand<Unit, Unit> Create(Action execute, IObservable<bool>? canExecute = null)
		=> ReactiveCommand.Create(execute, CanExecute(canExecute));

	public static ReactiveCommand<TParam, Unit> Create<TParam>(Action<TParam> execute, IObservable<bool>? canExecute = null)
		=> ReactiveCommand.Create(execute, CanExecute(canExecute));

	public static ReactiveCommand<Unit, Unit> CreateFromTask(Func<Task> action, IObservable<bool>? canExecuteNavigationCommand = null)
		=> ReactiveCommand.CreateFromTask(action, CanExecute(canExecuteNavigationCommand));

	public static ReactiveCommand<Unit, Unit> CreateFromTask(Func<CancellationToken, Task> action, IObservable<bool>? canExecuteNavigationCommand = null)
		=> ReactiveCommand.CreateFromTask(action, CanExecute(canExecuteNavigationCommand));

	public static ReactiveCommand<TParam, Unit> CreateFromTask<TParam>(Func<TParam, Task> action, IObservable<bool>? canExecuteNavigationCommand = null)
		=> ReactiveCommand.CreateFromTask(action, CanExecute(canExecuteNavigationCommand));

	public static ReactiveCommand<TParam, Unit> CreateFromTask<TParam>(Func<TParam, CancellationToken, Task> action, IObservable<bool>? canExecuteNavigationCommand = null)
		=> ReactiveCommand.CreateFromTask(action, CanExecute(canExecuteNavigationCommand));

	public static ReactiveCommand<Unit, Unit> CreateFromLockableTask(Func<Task> action, BehaviorSubject<bool> canExecute, IObservable<bool>? additionalCanExecute = null)
		=> ReactiveCommand.CreateFromTask(() => RunLocked(canExecute, action), CanExecute(canExecute, additionalCanExecute));

	public static ReactiveCommand<Unit, Unit> CreateFromLockableTask(Func<CancellationToken, Task> action, BehaviorSubject<bool> canExecute, IObservable<bool>? additionalCanExecute = null)
		=> ReactiveCommand.CreateFromTask(ct => RunLocked(canExecute, () => action(ct)), CanExecute(canExecute, additionalCanExecute));

	public static ReactiveCommand<TParam, Unit> CreateFromLockableTask<TParam>(Func<TParam, Task> action, BehaviorSubject<bool> canExecute, IObservable<bool>? additionalCanExecute = null)
		=> ReactiveCommand.CreateFromTask<TParam>(param => RunLocked(canExecute, () => action(param)), CanExecute(canExecute, additionalCanExecute));

	public static ReactiveCommand<TParam, Unit> CreateFromLockableTask<TParam>(Func<TParam, CancellationToken, Task> action, BehaviorSubject<bool> canExecute, IObservable<bool>? additionalCanExecute = null)
		=> ReactiveCommand.CreateFromTask<TParam>((param, ct) => RunLocked(canExecute, () => action(param, ct)), CanExecute(canExecute, additionalCanExecute));

	public static ReactiveCommand<Unit, TResult> CreateFromLockableTask<TResult>(Func<CancellationToken, Task<TResult>> action, BehaviorSubject<bool> canExecute, IObservable<bool>? additionalCanExecute = null)
		=> ReactiveCommand.CreateFromTask(ct => RunLocked(canExecute, () => action(ct)), CanExecute(canExecute, additionalCanExecute));

	/// <summary>
	/// Takes the gate (true -> false) and runs the action, giving the gate back when it ends; when
	/// the gate is already taken the action does not run. The take is atomic, so two executions
	/// started together (a double tap) run the action once.
	/// </summary>
	private static async Task RunLocked(BehaviorSubject<bool> gate, Func<Task> action)
	{
		if (!TryTake(gate))
			return;

		try
		{
			await action();
		}
		finally
		{
			gate.OnNext(true);
		}
	}

	/// <summary>As RunLocked above; yields default when the gate is already taken.</summary>
	private static async Task<TResult> RunLocked<TResult>(BehaviorSubject<bool> gate, Func<Task<TResult>> action)
	{
		if (!TryTake(gate))
			return default!;

		try
		{
			return await action();
		}
		finally
		{
			gate.OnNext(true);
		}
	}

	private static bool TryTake(BehaviorSubject<bool> gate)
	{
		lock (gate)
		{
			if (!gate.Value)
				return false;

			gate.OnNext(false);
			return true;
		}
	}

	/// <summary>
	/// All the given conditions and the app's command lock being free.
	/// </summary>
	private static IObservable<bool> CanExecute(params IObservable<bool>?[] conditions)
	{
		var unlocked = (Locator.Current.GetService<IReactiveCommandLockProvider>()?.Locked ?? Observable.Return(false))
			.Select(locked => !locked);

		return conditions
			.Where(it => it is not null)
			.Aggregate(unlocked, (all, it) => all.CombineLatest(it!, (a, b) => a && b))
			.DistinctUntilChanged();
	}
}
