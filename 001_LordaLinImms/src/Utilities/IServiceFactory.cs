/*
 * Extends IServiceProvider, redeclaring GetService with attributes that flag it to trimming and
 * ahead-of-time analysis as reflection-dependent.
 */
using System.Diagnostics.CodeAnalysis;

namespace LordaLin.Imms.Utilities;

public interface IServiceFactory : IServiceProvider
{
    [RequiresUnreferencedCode("Uses ActivatorUtilities.CreateInstance which requires public constructors")]
    [RequiresDynamicCode("ActivatorUtilities may generate dynamic code for constructor invocation")]
    object GetService(Type serviceType);
}
