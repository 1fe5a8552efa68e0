using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.Utilities;

public static class FilterButtonExtensions
{
    /// <summary>
    /// Shows each title on the filter tab and marks the tab active while the title is not the
    /// default one (the default title means no filter is set).
    /// </summary>
    public static void SetFilterIsActive(this IObservable<string> titles, RadTabItem filterButton, string defaultTitle, CompositeDisposable disposables)
    {
        ArgumentNullException.ThrowIfNull(filterButton);
        ArgumentNullException.ThrowIfNull(disposables);
        if (titles == null)
            return;

        titles
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(title =>
            {
                filterButton.Header = string.IsNullOrEmpty(title) ? defaultTitle : title;
                filterButton.SetActive(!string.IsNullOrEmpty(title) && title != defaultTitle);
            })
            .DisposeWith(disposables);
    }
}
