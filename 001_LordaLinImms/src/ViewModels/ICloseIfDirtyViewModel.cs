/*
 * Adds closing when not dirty to IViewModel, with an optional action, an override flag and
 * cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.ViewModels
{
    public interface ICloseIfDirtyViewModel : IViewModel
    {
        Task CloseIfNotDirty(Action ifNotCanceledAction = null, bool overrideCheck = false, CancellationToken ct = default);
    }
}
