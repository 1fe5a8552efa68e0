/*
 * Wraps one network action with two awaitable hooks, substituting a no-op task for any null one.
 * Execute awaits RunBefore, then the inner action, then RunAfter, so an exception from any step
 * stops the later ones.
 */
using LordaLin.Imms.Client;
using System.Diagnostics.CodeAnalysis;

namespace LordaLin.Imms.Data;

public sealed class CompositeNetworkAction : ICompositeNetworkAction
{
    public INetworkAction NetworkAction { [return: System.Diagnostics.CodeAnalysis.NotNull] get; }
    
    public Func<Task> RunBefore { [return: System.Diagnostics.CodeAnalysis.NotNull]  get; }

    public Func<Task> RunAfter { [return: System.Diagnostics.CodeAnalysis.NotNull] get;  }
    
    /// <summary>
    /// Takes over another composite's inner action and hooks instead of wrapping it.
    /// </summary>
    public CompositeNetworkAction(ICompositeNetworkAction networkAction)
    {
        NetworkAction = networkAction.NetworkAction;
        RunBefore = networkAction.RunBefore ?? EmptyTask;
        RunAfter = networkAction.RunAfter ?? EmptyTask;
    }

    public CompositeNetworkAction(INetworkAction networkAction, Func<Task>? runBefore = null, Func<Task>? runAfter = null)
    {
        NetworkAction = networkAction ?? throw new ArgumentException(nameof(networkAction));
        RunBefore = runBefore ?? EmptyTask;
        RunAfter = runAfter ?? EmptyTask;
    }

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        await RunBefore();

        await NetworkAction.Execute(dc, client, ct);
        
        await RunAfter();
    }

    /// <summary>
    /// The no-op hook lets Execute await both hooks without null checks.
    /// </summary>
    private static Func<Task> EmptyTask => () => Task.CompletedTask;

    public void Dispose()
    {
        // Only the inner action is disposed; the hooks are left alone.
        NetworkAction?.Dispose();
    }
}
