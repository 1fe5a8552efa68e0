/*
 * Contracts for units of work: IDataAction runs against a supplied DataContext, with or without a
 * result. ITwoStepNetworkAction is disposable and splits the work into fetching through an
 * ImmsClient and processing into a DataContext.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data
{
    public interface IDataAction<TResult>
    {
        Task<TResult> Execute(DataContext dc, CancellationToken ct = default);
    } // IDataAction

    public interface IDataAction
    {
        Task Execute(DataContext dc, CancellationToken ct = default);
    } // IDataAction

    public interface ITwoStepNetworkAction : INetworkAction, IDisposable
    {
        Task FetchData(ImmsClient client, CancellationToken ct = default);

        Task ProcessData(DataContext dc, CancellationToken ct = default);
    } // ITwoStepNetworkAction
} // LordaLin.Imms.Data
