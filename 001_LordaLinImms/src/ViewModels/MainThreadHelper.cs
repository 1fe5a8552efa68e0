using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Runs a function on the main (UI) thread, through ReactiveUI's main-thread scheduler that the
/// platform sets, and gives its result.
/// </summary>
public static class MainThreadHelper
{
	public static Task<T> RunOnMainThreadAsync<T>(Func<T> func)
		=> Observable.Start(func, RxApp.MainThreadScheduler).ToTask();

	public static Task RunOnMainThreadAsync(Action action)
		=> Observable.Start(action, RxApp.MainThreadScheduler).ToTask();
}
