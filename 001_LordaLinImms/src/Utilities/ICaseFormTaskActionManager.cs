/*
 * Shows a case form task by id, optionally with a view-model back stack and a form button location
 * that defaults to the origin.
 */
using LordaLin.Imms.ViewModels;
using System.Collections.Immutable;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities
{
    public interface ICaseFormTaskActionManager
    {
        Task ShowTask(long taskId, IImmutableStack<ViewModelBackStackEntry> backStack = null, Point formButtonLocation = default, CancellationToken ct = default);
    }
}
