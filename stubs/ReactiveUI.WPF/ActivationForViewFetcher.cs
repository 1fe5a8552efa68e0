// Stand-in for ReactiveUI.WPF's ActivationForViewFetcher: a WPF element is active while it is loaded.
using System.Reactive.Linq;
using System.Windows;

namespace ReactiveUI.Wpf;

public class ActivationForViewFetcher : IActivationForViewFetcher
{
    public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

    public IObservable<bool> GetActivationForView(IActivatableView view)
    {
        if (view is not FrameworkElement element)
            return Observable.Empty<bool>();

        var loaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Loaded += h, h => element.Loaded -= h).Select(_ => true);
        var unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Unloaded += h, h => element.Unloaded -= h).Select(_ => false);
        // Only Loaded and Unloaded drive activation here, while ReactiveUI's WPF fetcher also
        // treats an element as inactive while IsHitTestVisible is false.
        return Observable.Defer(() => Observable.Return(element.IsLoaded)).Concat(loaded.Merge(unloaded)).DistinctUntilChanged();
    }
}
