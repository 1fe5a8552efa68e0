using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Container that reloads its updates view model.
/// </summary>
public interface IUpdatesContainerViewModel
{
    /// <summary>User visible title of this view.</summary>
    string Title { get; }

    Task ReloadViewModelAsync(CancellationToken ct = default);
}
