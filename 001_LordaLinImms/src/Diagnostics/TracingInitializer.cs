using Microsoft.Extensions.DependencyInjection;

namespace LordaLin.Imms.Diagnostics;

/// <summary>
/// Resolves all ITraceEventSource instances so they subscribe to their data sources,
/// e.g. ViewModelFactory events.
/// </summary>
internal sealed class TracingInitializer : IAppInitializer
{
    private readonly IServiceProvider serviceProvider;

    public TracingInitializer(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
    }

    public Task Initialize(CancellationToken ct = default)
    {
        // Force resolution of ITraceEventSource instances
        _ = this.serviceProvider.GetServices<ITraceEventSource>().ToArray();
        return Task.CompletedTask;
    }
}
