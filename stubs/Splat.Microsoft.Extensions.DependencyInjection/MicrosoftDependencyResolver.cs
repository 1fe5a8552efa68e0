// A stand-in for Splat's MicrosoftDependencyResolver: Splat registrations go into an IServiceCollection while it is being built, and resolutions come from the IServiceProvider once it exists.
using global::Microsoft.Extensions.DependencyInjection;

namespace Splat.Microsoft.Extensions.DependencyInjection;

public class MicrosoftDependencyResolver : IDependencyResolver
{
    private readonly IServiceCollection? services;
    private readonly IServiceProvider? provider;

    public MicrosoftDependencyResolver(IServiceCollection services)
    {
        this.services = services;
    }

    public MicrosoftDependencyResolver(IServiceProvider provider)
    {
        this.provider = provider;
    }

    public object? GetService(Type? serviceType, string? contract = null) =>
        GetServices(serviceType, contract).LastOrDefault();

    public IEnumerable<object> GetServices(Type? serviceType, string? contract = null)
    {
        serviceType ??= typeof(NullServiceType);
        if (provider is null)
        {
            // Before the provider is built, the registrations that are already there are resolved
            // from a provider of the collection as it stands (not disposed: it would dispose what it hands out).
            return Resolve(services!.BuildServiceProvider(), serviceType, contract).ToArray();
        }

        return Resolve(provider, serviceType, contract);
    }

    private static IEnumerable<object> Resolve(IServiceProvider source, Type serviceType, string? contract) =>
        (contract is null
            ? source.GetServices(serviceType)
            : source.GetKeyedServices(serviceType, contract)).OfType<object>();

    public bool HasRegistration(Type? serviceType, string? contract = null)
    {
        serviceType ??= typeof(NullServiceType);
        if (provider is null)
            return services!.Any(it => it.ServiceType == serviceType && Equals(it.ServiceKey, contract));
        return contract is null
            ? provider.GetService<IServiceProviderIsService>()?.IsService(serviceType) ?? provider.GetService(serviceType) != null
            : provider.GetService<IServiceProviderIsKeyedService>()?.IsKeyedService(serviceType, contract) ?? false;
    }

    public void Register(Func<object?> factory, Type? serviceType, string? contract = null)
    {
        serviceType ??= typeof(NullServiceType);
        var collection = Mutable();
        if (contract is null)
            collection.AddTransient(serviceType, _ => factory()!);
        else
            collection.AddKeyedTransient(serviceType, contract, (_, _) => factory()!);
    }

    public void UnregisterCurrent(Type? serviceType, string? contract = null)
    {
        serviceType ??= typeof(NullServiceType);
        var collection = Mutable();
        var last = collection.LastOrDefault(it => it.ServiceType == serviceType && Equals(it.ServiceKey, contract));
        if (last != null)
            collection.Remove(last);
    }

    public void UnregisterAll(Type? serviceType, string? contract = null)
    {
        serviceType ??= typeof(NullServiceType);
        var collection = Mutable();
        foreach (var descriptor in collection.Where(it => it.ServiceType == serviceType && Equals(it.ServiceKey, contract)).ToArray())
            collection.Remove(descriptor);
    }

    public IDisposable ServiceRegistrationCallback(Type serviceType, string? contract, Action<IDisposable> callback) =>
        throw new NotSupportedException("The Microsoft.Extensions resolver has no registration callbacks.");

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }

    private IServiceCollection Mutable() => services ??
        throw new InvalidOperationException("The service provider is built; register in the IServiceCollection before it is.");
}
