// Stand-in for ReactiveUI.WPF's Registrations: what InitializeReactiveUI registers for WPF, and the dispatcher as RxApp.MainThreadScheduler.
using System.Windows;
using Splat;

namespace ReactiveUI.Wpf;

public class Registrations : IWantsToRegisterStuff
{
    public void Register(Action<Func<object>, Type> registerFunction)
    {
        // ReactiveUI's WPF registrations also add a boolean-to-visibility converter and a
        // data-template hook, but this stub registers only these two.
        registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
        registerFunction(() => new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));

        if (!ModeDetector.InUnitTestRunner())
        {
            RxApp.MainThreadScheduler = new DispatcherScheduler(() => Application.Current?.Dispatcher ?? System.Windows.Threading.Dispatcher.CurrentDispatcher);
        }
    }
}
