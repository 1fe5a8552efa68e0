using JetBrains.Annotations;
using System;

#nullable enable
namespace LordaLin.Imms.Data
{
    /// <summary>
    /// This attribute can be attached to a constructor that has parameters of an abstract type and will allow process to defer resolving the service resolving
    /// until it is first requested thereby side-stepping some DI circular dependency issues as the constructor may reference a type that references it.
    /// </summary>
    [MeansImplicitUse(ImplicitUseTargetFlags.WithMembers)]
    public sealed class CircularDependencyAttribute : Attribute
    {
        public CircularDependencyAttribute()
        {
        }
    }
}
