/*
 * Describes a network action wrapped with before and after hooks, which the default Deconstruct
 * unpacks into a tuple.
 */
using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data;

public interface ICompositeNetworkAction: INetworkAction
{
    INetworkAction NetworkAction { get; }

    Func<Task> RunBefore { get; }

    Func<Task> RunAfter { get; }
    
    void Deconstruct(out INetworkAction networkAction, out Func<Task> runBefore, out Func<Task> runAfter)
    {
        networkAction = NetworkAction;
        runBefore = RunBefore;
        runAfter = RunAfter;
    }
}
