/*
 * Returns the view model stored under a string key, or creates one through the factory and stores
 * it under that key when none exists. Get checks its arguments, looks the key up in the store, and
 * rejects a stored instance of the wrong type. The generic Get passes its type argument to the
 * non-generic Get and casts the result.
 */
using System.Linq;
using LordaLin.Imms.Diagnostics;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.ViewModels;

public sealed class ViewModelProvider : IViewModelProvider
{
    private readonly IViewModelStore store;
    private readonly IViewModelFactory factory;

    public ViewModelProvider(IViewModelStore store, IViewModelFactory factory)
    {
        this.store = store ?? throw new ArgumentNullException(nameof(store));
        this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
    }

    public IViewModel Get(
        [System.Diagnostics.CodeAnalysis.DynamicallyAccessedMembers(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All)]
        Type viewModelType,
        string key)
    {
        if (viewModelType is null)
            throw new ArgumentNullException(nameof(viewModelType));
        if (!typeof(IViewModel).IsAssignableFrom(viewModelType))
            throw new ArgumentException(nameof(viewModelType));
        if (string.IsNullOrEmpty(key))
            throw new ArgumentException(nameof(key));

        var viewModel = store.Get(key);

        // A key already holding a view model of another type throws instead of being replaced, so
        // one key never maps to two types.
        if (viewModel is not null && !viewModelType.IsInstanceOfType(viewModel))
            throw new InvalidCastException($"{key}: {viewModel.GetType().FullName} cannot be cast to {viewModelType.FullName}");

        if (viewModel is null)
        {
            // The request carries only the type, so the created view model gets no parameter;
            // waiting on Result makes this call block until the factory's task completes.
            viewModel = factory.NewViewModel(new ViewModelRequest(viewModelType), default).Result;
            // Only a newly created view model is added, so the next Get with the same key returns
            // this same instance.
            store.Add(key, viewModel);
        }

        return viewModel;
    }

    public TViewModel Get<
        [System.Diagnostics.CodeAnalysis.DynamicallyAccessedMembers(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All)]
        TViewModel>(string key)
        where TViewModel : IViewModel
        => (TViewModel)Get(typeof(TViewModel), key);
}
