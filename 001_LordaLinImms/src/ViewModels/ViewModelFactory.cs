/*
 * Builds a view model for a ViewModelRequest. It resolves the instance from the service factory,
 * records its type, hands over the request and any parameter, raises ViewModelCreated, awaits
 * Initialize and then raises ViewModelInitialized. Any failure after resolution disposes the
 * instance before rethrowing, so no half-built view model is returned.
 */
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.DependencyInjection;

namespace LordaLin.Imms.ViewModels;

public sealed class ViewModelFactory(IServiceFactory serviceFactory) : IViewModelFactory
{
	private readonly IServiceFactory serviceFactory =
		serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));

	public event EventHandler<ViewModelEventArgs>? ViewModelCreated;

	public event EventHandler<ViewModelEventArgs>? ViewModelInitialized;

	public async Task<IViewModel> NewViewModel(ViewModelRequest request, CancellationToken ct = default)
	{
		if (request is null)
			throw new ArgumentNullException(nameof(request));

		ct.ThrowIfCancellationRequested();

		var vm = (IViewModel)serviceFactory.GetRequiredService(request.ViewModelType);

		try
		{
			vm.Metadata.ViewModelType = request.ViewModelType;

			if (vm is IViewModelWithRequest vmWithRequest)
			{
				vmWithRequest.SetRequest(request);
			}

			if (request.Parameter is not null)
			{
				// The parameter type closes the generic interface, so a
				// TransitionDetailsViewModel.Parameter gives
				// IViewModelWithParameter<TransitionDetailsViewModel.Parameter>, and SetParameter
				// is found on it. Exceptions thrown inside arrive wrapped by MethodInfo.Invoke.
				var genericType = typeof(IViewModelWithParameter<>).MakeGenericType(request.ParameterType);
				var setParameterMethod =
					genericType.GetMethod(nameof(IViewModelWithParameter<>.SetParameter)) ??
					throw new MissingMemberException(
						typeof(IViewModelWithParameter<>).Name, nameof(IViewModelWithParameter<>.SetParameter));

				setParameterMethod.Invoke(vm, [request.Parameter]);
			}

			ViewModelCreated?.Invoke(this, new(vm));

			await vm.Initialize(ct);

			ViewModelInitialized?.Invoke(this, new(vm));

			return vm;
		}
		catch
		{
			// The bare throw rethrows the original exception with its stack trace after the
			// instance is disposed.
			vm.Dispose();
			throw;
		}
	}
}
