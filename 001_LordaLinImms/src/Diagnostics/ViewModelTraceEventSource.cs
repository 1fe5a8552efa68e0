/*
 * Turns view model lifecycle events into trace events. Creation emits ActivityBegin and subscribes
 * to ViewStateChanged, and initialization emits an Event with the value Initialized. Each state
 * change emits an Event named after the state, and Destroyed also emits ActivityEnd and
 * unsubscribes. Every event uses IViewModel as the source type and the concrete type plus metadata
 * Id as the source id, so begin and end events match up.
 */
namespace LordaLin.Imms.Diagnostics;

internal sealed class ViewModelTraceEventSource : ITraceEventSource
{
    private readonly ITraceEventSink sink;

    public ViewModelTraceEventSource(ITraceEventSink sink, ViewModels.IViewModelFactory viewModelFactory)
    {
        if (viewModelFactory is null)
        {
            throw new ArgumentNullException(nameof(viewModelFactory));
        }

        this.sink = sink ?? throw new ArgumentNullException(nameof(sink));

        // Subscribing here means tracing starts as soon as this instance is constructed, and stays
        // active for as long as the factory holds these handlers.
        viewModelFactory.ViewModelCreated += this.OnViewModelCreated;
        viewModelFactory.ViewModelInitialized += this.OnViewModelInitialized;
    }

    private void OnViewModelCreated(object? sender, ViewModels.ViewModelEventArgs e)
    {
        TraceEventSink.Emit<ViewModels.IViewModel>(this.sink, TraceEventType.ActivityBegin, GetViewModelId(e.ViewModel));
        e.ViewModel.ViewStateChanged += this.OnViewStateChanged;
    }

    private void OnViewModelInitialized(object? sender, ViewModels.ViewModelEventArgs e)
    {
        TraceEventSink.Emit<ViewModels.IViewModel>(this.sink, TraceEventType.Event, GetViewModelId(e.ViewModel), "Initialized");
    }

    private void OnViewStateChanged(object? sender, ViewModels.ViewStateChangedEventArgs e)
    {
        // Senders that are not view models are ignored.
        if (sender is not ViewModels.IViewModel viewModel)
        {
            return;
        }

        var viewModelId = GetViewModelId(viewModel);
        TraceEventSink.Emit<ViewModels.IViewModel>(this.sink, TraceEventType.Event, viewModelId, e.ViewState.ToString());

        if (e.ViewState == ViewModels.ViewState.Destroyed)
        {
            TraceEventSink.Emit<ViewModels.IViewModel>(this.sink, TraceEventType.ActivityEnd, viewModelId);
            // Unsubscribing after Destroyed means a view model sends no more events once its
            // activity has ended.
            viewModel.ViewStateChanged -= this.OnViewStateChanged;
        }
    }

    /// <summary>
    /// For example, an instance of type Shop.CartViewModel with metadata Id 7 gives the id
    /// "Shop.CartViewModel[7]".
    /// </summary>
    private static string GetViewModelId(ViewModels.IViewModel viewModel) => $"{viewModel.GetType().FullName}[{viewModel.Metadata.Id}]";
}
