/*
 * Exposes a copy-link command as a ReactiveUI command taking and returning Unit.
 */
using System.Reactive;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public interface IHasCopyLinkViewModel
{
    ReactiveCommand<Unit, Unit> CopyLinkCommand { get; }
}
