/*
 * Gives a list screen a one-shot awaitable outcome: a subclass passes the chosen parameter to
 * ReturnResult, completing Result, and disposal before that cancels Result.
 */
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels
{
    public abstract class BaseScreenListViewModel : ViewModelWithBackStack<BaseScreenParameter>
    {
        protected readonly IAnalyticsManager AnalyticsManager;

        public Task<BaseScreenParameter> Result => result.Task;
        /// <summary>
        /// RunContinuationsAsynchronously stops code awaiting Result from running inline inside
        /// ReturnResult or Dispose.
        /// </summary>
        private readonly TaskCompletionSource<BaseScreenParameter> result =
            new(TaskCreationOptions.RunContinuationsAsynchronously);

        protected BaseScreenListViewModel(
            IViewModelNavigator navigator,
            IAnalyticsManager analyticsManager)
            : base(navigator)
        {
            AnalyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        }

        public override void Dispose()
        {
            if (!result.Task.IsCompleted)
            {
                result.TrySetCanceled();
            }

            base.Dispose();
        }

        protected void ReturnResult(BaseScreenParameter screen)
        {
            // Only the first completion counts, so later ReturnResult calls, or cancellation on
            // Dispose, leave Result unchanged.
            result.TrySetResult(screen);
        }
    }
}
