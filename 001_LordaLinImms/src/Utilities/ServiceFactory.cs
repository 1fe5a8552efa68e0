/*
 * Resolves a type from the wrapped service provider. When nothing is registered for it, the type
 * is built with ActivatorUtilities, which fills constructor parameters from the same provider.
 * Both GetService entry points follow this path, so neither returns null: each returns an instance
 * or throws.
 */
using Microsoft.Extensions.DependencyInjection;

namespace LordaLin.Imms.Utilities;

/// <summary>
///    Service provider adapter that falls back to constructing unregistered types.
/// </summary>
public sealed class ServiceFactory(IServiceProvider serviceProvider) : IServiceFactory, IServiceProvider {
   private readonly IServiceProvider serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
   private readonly Lock activationLock = new();

   [System.Diagnostics.CodeAnalysis.RequiresUnreferencedCode("Uses ActivatorUtilities.CreateInstance which requires public constructors")]
   [System.Diagnostics.CodeAnalysis.RequiresDynamicCode("ActivatorUtilities may generate dynamic code for constructor invocation")]
   object IServiceFactory.GetService(Type serviceType) {
      ArgumentNullException.ThrowIfNull(serviceType);

      IServiceProvider provider = this.serviceProvider;
      object? existing = provider.GetService(serviceType);
      if (existing is not null) {
         return existing;
      }

      using Lock.Scope _ = this.activationLock.EnterScope();
      // Checks again under the lock before creating. The new instance is not stored, so each later
      // request for an unregistered type builds another one.
      existing = provider.GetService(serviceType);
      if (existing is not null) {
         return existing;
      }
      try {
         return ActivatorUtilities.CreateInstance(provider, serviceType);
      } catch (Exception ex) when (ex is InvalidOperationException or NullReferenceException) {
         throw new InvalidOperationException(
            $"Failed to create instance of type '{serviceType.FullName}'. Ensure the type is registered in the DI container or all constructor dependencies are resolvable.", ex);
      }
   }

   object? IServiceProvider.GetService(Type serviceType) => ((IServiceFactory)this).GetService(serviceType);
}
