using LordaLin.Imms.Utilities;
using Xunit;

namespace LordaLin.Imms.Tests;

public class RulesTests
{
    [Fact]
    public async System.Threading.Tasks.Task SynchronizedTaskNoWait_SkipsCallsWhileARunIsInProgress()
    {
        var runs = 0;
        var gate = new TaskCompletionSource();
        Func<CancellationToken, System.Threading.Tasks.Task> save = async _ => { runs++; await gate.Task; };
        var decorated = save.SynchronizedTaskNoWait();

        var first = decorated(default);
        var second = decorated(default);
        Assert.True(second.IsCompleted);
        Assert.Equal(1, runs);

        gate.SetResult();
        await first;
        await decorated(default);
        Assert.Equal(2, runs);

        // A failed run frees the gate for the next call.
        Func<CancellationToken, System.Threading.Tasks.Task> failing = _ => throw new InvalidOperationException();
        var decoratedFailing = failing.SynchronizedTaskNoWait();
        await Assert.ThrowsAsync<InvalidOperationException>(() => decoratedFailing(default));
        await Assert.ThrowsAsync<InvalidOperationException>(() => decoratedFailing(default));
    }

    [Fact]
    public async System.Threading.Tasks.Task MemoizeTask_ReusesTheTaskAndRetriesAfterAFailure()
    {
        var runs = 0;
        Func<CancellationToken, Task<bool>> open = _ => System.Threading.Tasks.Task.FromResult(++runs == 1 ? throw new InvalidOperationException() : true);
        var decorated = open.MemoizeTask();

        await Assert.ThrowsAsync<InvalidOperationException>(() => decorated(default));
        Assert.True(await decorated(default));
        Assert.True(await decorated(default));
        Assert.Equal(2, runs);
    }
}
