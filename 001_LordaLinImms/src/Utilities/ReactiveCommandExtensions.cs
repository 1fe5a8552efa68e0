/*
 * Lets callers execute a command directly. The parameter is wrapped in a single-value observable
 * and passed to ReactiveUI's InvokeCommand, and the returned subscription can be disposed.
 */
using global::System;
using global::System.Reactive;
using global::System.Reactive.Linq;
using global::System.Windows.Input;
using ReactiveUI;

namespace LordaLin.Imms.Utilities;

public static class ReactiveCommandExtensions
{
    public static IDisposable? InvokeCommand(this ICommand command, object? parameter = null)
        => Observable.Return(parameter).InvokeCommand(command);

    /// <summary>
    /// The typed overload keeps the command's parameter type T.
    /// </summary>
    public static IDisposable? InvokeCommand<T,TResult>(this ReactiveCommandBase<T,TResult> command, T? parameter = default)
        => Observable.Return(parameter).InvokeCommand(command);
}
