/*
 * Implements IMainThread by passing each call straight to the matching static MAUI MainThread
 * member, so code that depends on the interface can be given this instance or a substitute. It
 * keeps no state, and each overload returns MainThread's result unchanged, including the tasks
 * from InvokeOnMainThreadAsync.
 */
using Microsoft.Maui.ApplicationModel;

namespace LordaLin.Imms.Utilities
{
    internal sealed class MainThreadImplementation : IMainThread
    {
        /// <summary>
        /// Preserve with Conditional = true keeps this empty constructor whenever trimming keeps
        /// the type itself.
        /// </summary>
        [SQLitePCL.PreserveAttribute(Conditional = true)]
		public MainThreadImplementation()
		{
			
		}

        public bool IsMainThread
        {
            get { return MainThread.IsMainThread; }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            MainThread.BeginInvokeOnMainThread(action);
        }
        public Task InvokeOnMainThreadAsync(Action action)
        {
            return MainThread.InvokeOnMainThreadAsync(action);
        }
        public Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            return MainThread.InvokeOnMainThreadAsync(func);
        }
        public Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            return MainThread.InvokeOnMainThreadAsync(funcTask);
        }
        public Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            return MainThread.InvokeOnMainThreadAsync(funcTask);
        }
        public Task<SynchronizationContext> GetMainThreadSynchronizationContextAsync()
        {
            return MainThread.GetMainThreadSynchronizationContextAsync();
        }
    }
}
