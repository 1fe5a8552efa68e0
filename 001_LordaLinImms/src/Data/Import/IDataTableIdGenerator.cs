/*
 * Supplies a new long id for a given table name through NewId.
 */
using System.Data.Common;
using Google.Protobuf;
using LordaLin.Imms.Client;
using Microsoft.Data.Sqlite;

namespace LordaLin.Imms.Data.Import;

public interface IDataTableIdGenerator
{
    long NewId(string table);
}
