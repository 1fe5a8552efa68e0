/*
 * Describes a fluent builder that collects items with Add or AddRange and registers asynchronous
 * hooks to run before and after the import. Build then produces the IDataImport.
 */
using System.Data.Common;
using Google.Protobuf;
using LordaLin.Imms.Client;
using Microsoft.Data.Sqlite;

namespace LordaLin.Imms.Data.Import;

/// <summary>
/// T is contravariant, so a builder for a base class can be used where a builder for a derived
/// class is expected. Each configuring method returns the builder so that calls can chain.
/// </summary>
public interface IDataImportBuilder<in T>
    where T : class
{
    IDataImportBuilder<T> Add(T data);
    IDataImportBuilder<T> AddRange(
      IEnumerable<T>    data,
        CancellationToken ct = default);

    IDataImportBuilder<T> RunBeforeImport(
        Func<DataContext, CancellationToken, Task> action);
    IDataImportBuilder<T> RunAfterImport(
        Func<DataContext, CancellationToken, Task> action);

    IDataImport Build(CancellationToken ct = default);
}
