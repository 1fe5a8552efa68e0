/*
 * Wraps an asynchronous delegate as a WPF command, with an optional predicate deciding whether it
 * can run; Execute ignores its parameter.
 */
using LordaLin.Imms.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LordaLin.Imms.Wpf.Utilities;

public class AsyncCommand : ICommand {
    private Func<Task> execute;
    private Func<bool>? canExecute;

    public AsyncCommand(Func<Task> execute, Func<bool>? canExecute = null) {
        this.execute = execute;
        this.canExecute = canExecute;
    }
    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => canExecute?.Invoke() ?? true;

    /// <summary>
    /// Exceptions are caught here and passed to the shared handler, since an async void method has
    /// no task to carry them to a caller.
    /// </summary>
    public async void Execute(object? parameter) {
        try {
            await this.execute();
        } catch (Exception ex) {
            ExceptionHandler.OnUnhandledException(ex, false, true);
        }
    }
}
