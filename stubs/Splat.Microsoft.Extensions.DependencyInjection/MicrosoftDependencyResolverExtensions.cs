// A stand-in for Splat's UseMicrosoftDependencyResolver extensions: makes Splat's Locator register into the service collection, then resolve from the built provider.
using global::Microsoft.Extensions.DependencyInjection;

namespace Splat.Microsoft.Extensions.DependencyInjection;

public static class MicrosoftDependencyResolverExtensions
{
    public static void UseMicrosoftDependencyResolver(this IServiceCollection services) =>
        Locator.SetLocator(new MicrosoftDependencyResolver(services));

    public static void UseMicrosoftDependencyResolver(this IServiceProvider serviceProvider) =>
        Locator.SetLocator(new MicrosoftDependencyResolver(serviceProvider));
}
