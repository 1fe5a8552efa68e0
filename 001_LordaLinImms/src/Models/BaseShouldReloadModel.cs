/*
 * Gives models a one-shot reload flag: ShouldReload returns true once, then false until the
 * disposable it adds to the caller's CompositeDisposable is disposed and re-arms it.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace LordaLin.Imms.Models
{
    public abstract class BaseShouldReloadModel : ReactiveObject, IShouldReloadModel
    {
        private bool shouldReload = true;

        public bool ShouldReload(CompositeDisposable disposables)
        {
            if (!shouldReload)
            {
                return false;
            }

            shouldReload = false;
            Disposable.Create(ResetShouldReload).DisposeWith(disposables);

            return true;
        }

        private void ResetShouldReload()
        {
            shouldReload = true;
        }
    }
}
