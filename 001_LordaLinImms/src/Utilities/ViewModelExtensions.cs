using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using TimeSpan = System.TimeSpan;
using Microsoft.Extensions.Logging;
using Dispatcher = Microsoft.Maui.Dispatching.Dispatcher;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.Utilities;

public static class ViewModelExtensions
{
    /// <summary>
    /// The default wait used when AwaitInitialization is given no timeout.
    /// </summary>
    private const double AwaitInitializationTimeoutSeconds = 30;
    private static readonly ILogger Logger = Logging.GetLogger(typeof(ViewModelExtensions));

    /// <summary>
    /// Settable so the factory source can be replaced. By default it resolves from App.Services,
    /// which must be set before first use.
    /// </summary>
    internal static Func<IServiceFactory> ServiceFactoryProvider { get; set; } =
        () => App.Services!.GetRequiredService<IServiceFactory>();

    /// <summary>
    /// Determines whether the specified view model represents a navigation proxy.
    /// </summary>
    /// <param name="viewModel">The view model instance to check.</param>
    /// <returns>true if the view model is a navigation proxy; otherwise, false.</returns>
    public static bool IsNavigationProxy(this IViewModel viewModel)
    {
        // A null view model gives false rather than throwing.
        return viewModel?.Metadata.ViewHandle is IProxyNavigationHandler proxyNavigator && proxyNavigator.IsNavigationProxy();
    }

    /// <summary>
    /// Creates a new view model and attaches it to the current view model's collection for lifecycle management.
    /// </summary>
    /// <typeparam name="TViewModel">The type of the new view model to resolve and attach.</typeparam>
    /// <param name="viewModel">The current view model to which the new view model will be attached.</param>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="viewModel"/> is null.</exception>
    /// <returns>The newly created and attached view model instance.</returns>
    /// <remarks>
    /// <para>This method is the recommended and only supported way to create a new view model from within another view model.</para>
    /// <para>The newly created view model will be automatically disposed when the parent view model is disposed.</para>
    /// <para>The view model is registered with the parent's <see cref="ViewModelMetadata.AttachedViewModels" /> collection.</para>
    /// </remarks>
    /// <example>
    /// <code>
    /// // In a view model constructor or method:
    /// var childViewModel = this.NewAttached&lt;ChildViewModel&gt;();
    /// childViewModel.Initialize(initialData);
    /// await childViewModel.LoadDataAsync();
    /// </code>
    /// </example>
    public static TViewModel NewAttached<TViewModel>(this IViewModel viewModel) where TViewModel : IViewModel
    {
        if (viewModel == null)
        {
            throw new ArgumentNullException(nameof(viewModel));
        }

        var serviceFactory = ServiceFactoryProvider();
        var newViewModel = serviceFactory.GetRequiredService<TViewModel>();

        var metadata = viewModel.Metadata;
        // The set is created on first attach; it is keyed by equality, so adding the same instance
        // twice keeps a single entry.
        metadata.AttachedViewModels ??= new HashSet<IViewModel>();

        viewModel.Metadata.AttachedViewModels.Add(newViewModel);
        newViewModel.Metadata.Attached = true;

        return newViewModel;
    }

    /// <summary>
    /// Asynchronously retrieves the result from a view model represented by the specified task.
    /// </summary>
    /// <remarks>Use this method to extract the result from a view model that is only available after an
    /// asynchronous operation completes. This is useful in UI scenarios where view models expose results
    /// asynchronously.</remarks>
    /// <typeparam name="TViewModel">The type of the view model that implements <see cref="IViewModelWithResult{TResult}"/>.</typeparam>
    /// <typeparam name="TResult">The type of result produced by the view model.</typeparam>
    /// <param name="task">A task that, when completed, provides access to the view model containing the result.</param>
    /// <returns>The result produced by the view model, or the default value for <typeparamref name="TResult"/> if no result is
    /// available.</returns>
    public static async Task<TResult?> AwaitResult<TViewModel, TResult>(this Task<TViewModel> task)
        where TViewModel : IViewModelWithResult<TResult?>
    {
        TViewModel vm = task != null ? await task : throw new ArgumentNullException(nameof(task));
        return await vm.Result;
    }

    /// <summary>
    /// Awaits the initialization task of a view model, with an optional timeout.
    /// </summary>
    /// <remarks>
    /// If the view model's initialization does not complete within the specified timeout, the method returns
    /// without waiting further. It is important to note that this method does NOT stop or cancel the
    /// underlying initialization task of the view model; it simply stops awaiting it, allowing the view
    /// model to remain in its partially initialized state.
    /// </remarks>
    /// <typeparam name="TViewModel">The type of the view model, which must mark initialization.</typeparam>
    /// <param name="task">The task representing the view model being initialized.</param>
    /// <param name="timeout">The maximum duration to wait for initialization. If null, a default timeout of 30 seconds is used.</param>
    /// <returns>A task that completes when the view model is initialized or the timeout expires.</returns>
    public static async Task AwaitInitialization<TViewModel>(this Task<TViewModel> task, TimeSpan? timeout = null)
        where TViewModel : IViewModelMarkInitialization
    {
        ArgumentNullException.ThrowIfNull(task);

        timeout ??= TimeSpan.FromSeconds(AwaitInitializationTimeoutSeconds);
        var vm = await task;
        if (vm == null)
        {
            Logger.LogInformation("{Method}: ViewModel null", nameof(AwaitInitialization));
            return;
        }

        // On timeout the initialization keeps running and nothing is thrown; only a log line
        // records it. An Initialized task that faults also just ends the wait without throwing
        // here.
        if (await Task.WhenAny(vm.Initialized, Task.Delay(timeout.Value)) != vm.Initialized)
        {
            Logger.LogInformation("{ViewModelType} initialization timed out after {Seconds} seconds.",
                vm.GetType(), timeout.Value.TotalSeconds);
        }
    }
}
