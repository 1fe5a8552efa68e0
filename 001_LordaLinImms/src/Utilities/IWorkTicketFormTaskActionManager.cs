using System.Collections.Immutable;
using System.Drawing;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Opens a work ticket form task; the back stack and button location are optional.
/// </summary>
public interface IWorkTicketFormTaskActionManager
{
    /// <summary>
    /// The entry point for showing a wt form
    /// </summary>
    Task ShowTask(long taskId, IImmutableStack<ViewModelBackStackEntry>? backStack = null, Point formButtonLocation = default, CancellationToken ct = default);
}
