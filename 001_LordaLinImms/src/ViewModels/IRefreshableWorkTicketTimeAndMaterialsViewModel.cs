/*
 * Refreshes work ticket time and materials from a DataContext, a WT entity and the current User.
 * It has the same shape as the case variant.
 */
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public interface IRefreshableWorkTicketTimeAndMaterialsViewModel : IViewModel, IActivatableViewModel
{
    Task RefreshAsync(DataContext dc, WT workTicket, User currentUser, CancellationToken ct = default);
}
