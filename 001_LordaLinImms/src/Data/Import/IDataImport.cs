/*
 * Describes a prepared import that reports a Count and applies itself to a DataContext through
 * RunImport, returning an int result asynchronously.
 */
using System.Data.Common;
using Google.Protobuf;
using LordaLin.Imms.Client;
using Microsoft.Data.Sqlite;

namespace LordaLin.Imms.Data.Import;

public interface IDataImport
{
    int Count { get; }

    Task<int> RunImport(DataContext dc, CancellationToken ct = default);
}
