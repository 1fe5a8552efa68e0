/*
 * Lazily starts a task once and lets callers await the instance directly; synchronous factories
 * run through Task.Run.
 */
using System.Runtime.CompilerServices;

namespace LordaLin.Imms.Utilities;

public sealed class AsyncLazy<T> : Lazy<Task<T>>
{
    public AsyncLazy(Func<Task<T>> valueFactory) : base(valueFactory)
    {
    }

    public AsyncLazy(Func<T> valueFactory) : base(() => Task.Run(valueFactory))
    {
    }

    public TaskAwaiter<T> GetAwaiter() => Value.GetAwaiter();
}
