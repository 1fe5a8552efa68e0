/*
 * Refreshes case time and materials from a DataContext, an SR entity and the current User.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public interface IRefreshableCaseTimeAndMaterialsViewModel : IViewModel, IActivatableViewModel
{
    Task RefreshAsync(DataContext dc, SR @case, User currentUser, CancellationToken ct = default);
}
