/*
 * Exposes an observable stream of boolean states under the name Locked.
 */
namespace LordaLin.Imms.Utilities;

public interface IReactiveCommandLockProvider
{
    IObservable<bool> Locked { get; }
}
