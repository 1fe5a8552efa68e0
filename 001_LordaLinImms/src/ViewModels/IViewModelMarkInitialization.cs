/*
 * Describes a view model that exposes a Task tracking its initialization.
 */
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels
{
    public interface IViewModelMarkInitialization : IViewModel
    {
        Task Initialized { get; }
    }

}
