/*
 * Describes a form view model with back stack and request support, and CanClose and ForceClose
 * flags. Its CloseIfNotDirty signature matches ICloseIfDirtyViewModel, though that interface is
 * not inherited.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.ViewModels
{
    public interface IFormViewModel : IViewModelWithBackStack, IViewModelWithRequest
    {
        bool CanClose { get; }
        bool ForceClose { get; }
        Task CloseIfNotDirty(Action ifNotCanceledAction = null, bool overrideCheck = false, CancellationToken ct = default);
    }
}
