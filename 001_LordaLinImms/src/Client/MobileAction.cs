/*
 * Empty abstract generic base whose type parameter is restricted to IModelId implementations.
 */
using System.Diagnostics.CodeAnalysis;

namespace LordaLin.Imms.Client
{
    public abstract class MobileAction<T> where T : IModelId
    {
        protected MobileAction() { }
    }
}
