/*
 * Exposes an email command as a parameterless ReactiveUI command.
 */
using System.Reactive;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public interface IHasEmailActionViewModel
{
    ReactiveCommand<Unit, Unit> EmailCommand { get; }
}
