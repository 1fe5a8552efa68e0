using ReactiveUI;

namespace LordaLin.Imms.ViewModels
{
    /// <summary>
    /// Base view model contract with metadata, view state events and release.
    /// </summary>
    public interface IViewModel : IActivatableViewModel, IDisposable
    {
        ViewModelMetadata Metadata { get; }
        event EventHandler<ViewStateChangedEventArgs>? ViewStateChanged;

        /// <summary>
        /// Release is separate from Dispose.
        /// </summary>
        void Release();

        /// <summary>Blocking until data is loaded. Long running/complex tasks should be started as separate threads.</summary>
        Task Initialize(CancellationToken ct = default);

        /// <summary>
        /// Allows the platform to notify the view model how the view's status has changed.
        /// i.e. closing, closed, dismissed, suspended, restored, etc. 
        /// </summary>
        void OnViewState(ViewState state, ViewStateFlags flags = ViewStateFlags.None);
    }
}
