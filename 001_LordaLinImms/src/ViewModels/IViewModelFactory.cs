/*
 * Creates view models asynchronously from a ViewModelRequest. It raises one event when a view
 * model is created and another when it is initialized.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.ViewModels
{
    public interface IViewModelFactory
    {
        event EventHandler<ViewModelEventArgs> ViewModelCreated;
        event EventHandler<ViewModelEventArgs> ViewModelInitialized;

        Task<IViewModel> NewViewModel(ViewModelRequest request, CancellationToken ct = default);        
    }
}
