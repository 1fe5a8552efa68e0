using LordaLin.Imms.Data;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels
{
    /// <summary>
    /// Refresh takes the data context from the caller.
    /// </summary>
    public interface IRefreshableViewModel : IViewModel, IActivatableViewModel
    {
        /// <summary>
        /// Only called if View subscribed. Never valid for initialization.
        /// </summary>
        Task RefreshAsync(DataContext dc, CancellationToken ct = default);
    }
}
