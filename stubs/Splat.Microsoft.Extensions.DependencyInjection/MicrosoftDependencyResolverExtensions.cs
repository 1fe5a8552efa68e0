// A stand-in for Splat's UseMicrosoftDependencyResolver extensions: makes Splat's Locator register into the service collection, then resolve from the built provider.
using global::Microsoft.Extensions.DependencyInjection;

namespace Splat.Microsoft.Extensions.DependencyInjection;

public static class MicrosoftDependencyResolverExtensions
{
    public static void UseMicrosoftDependencyResolver(this IServiceCollection services) =>
        Locator.SetLocator(new MicrosoftDependencyResolver(services));

    /// <summary>
    /// The registrations are in the collection already, so the resolver-changed callbacks (which
    /// register again, e.g. ReactiveUI's) are held back: the built provider takes no registrations.
    /// </summary>
    public static void UseMicrosoftDependencyResolver(this IServiceProvider serviceProvider)
    {
        using (Locator.SuppressResolverCallbackChangedNotifications())
        {
            Locator.SetLocator(new MicrosoftDependencyResolver(serviceProvider));
        }
    }
}
