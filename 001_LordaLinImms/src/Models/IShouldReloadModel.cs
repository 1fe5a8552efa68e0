/*
 * Asks a model whether it should reload and passes a CompositeDisposable that the model may add
 * disposables to.
 */
using System.Reactive.Disposables;

namespace LordaLin.Imms.Models
{
    public interface IShouldReloadModel
    {
        bool ShouldReload(CompositeDisposable disposables);
    }
}
