/*
 * Adds missing cells to the stored change payloads of server update jobs that are still pending.
 * ProvideScript reads each qualifying blob in chunks into one reused memory stream.
 * TransformPayload decompresses the gzip JSON, passes every update's old and new data rows to
 * TransformUpdate, and recompresses into the same stream. TryAddColumn appends a null cell only
 * when the column is absent, and a row is written back only if some cell was added.
 */
using System.Data;
using System.IO.Compression;
using DbUp.Engine;
using LordaLin.Imms.Diagnostics;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;

namespace LordaLin.Imms.Data.Migrations;

/// <summary>
/// Adds the missing columns to the payloads of pending server update jobs
/// </summary>
public sealed class V0071_ServerUpdatePayload : IScript
{
    public V0071_ServerUpdatePayload()
    {
    }
    
    private readonly ILogger logger = Diagnostics.Logging.GetLogger<V0071_ServerUpdatePayload>();

    public string ProvideScript(Func<IDbCommand> dbCommandFactory)
    {
        Stopwatch stopwatch = Stopwatch.StartNew();
        logger.LogInformation("Executing ...");
        
        using MemoryStream stream = new();
        var buffer = new byte[8192];

        using (var dbCommand = dbCommandFactory())
        {
            dbCommand.CommandText = "UPDATE ServerUpdatePayload SET Data = @data WHERE Id = @id";
            var dataParameter = dbCommand.CreateParameter();
            dataParameter.ParameterName = "@data";
            dataParameter.DbType = DbType.Binary;
            dbCommand.Parameters.Add(dataParameter);
            var idParameter = dbCommand.CreateParameter();
            idParameter.ParameterName = "@id";
            idParameter.DbType = DbType.Int64;
            dbCommand.Parameters.Add(idParameter);
            // Prepared once and reused for every modified row; only the two parameter values
            // change between runs.
            dbCommand.Prepare();

            using var payloadCommand = dbCommandFactory();
            // Finished jobs, those with status Committed, RolledBack or Discarded, are excluded,
            // so their payloads stay as they are.
            payloadCommand.CommandText = @"SELECT p.Id, p.Data
FROM ServerUpdatePayload p
WHERE EXISTS(SELECT 1
             FROM ServerUpdateJob j
             WHERE j.Id = p.JobId AND Status NOT IN ('Committed', 'RolledBack', 'Discarded'))";

            using var reader = payloadCommand.ExecuteReader();
            while (reader.Read())
            {
                var id = reader.GetInt64(0);
                // The stream is reused for every row, so it is rewound and truncated first.
                // Without this, bytes from a longer previous payload would remain after the new
                // one.
                stream.Seek(0, SeekOrigin.Begin);
                stream.SetLength(0);

                // Worked example: a 20000-byte blob gives reads of 8192, 8192 and 3616 bytes, and
                // the short third read ends the loop. A blob of exactly 16384 bytes needs a third
                // read that returns 0, which also ends it.
                var offset = 0;
                while (true)
                {
                    var bytesRead = (int)reader.GetBytes(1, offset, buffer, 0, buffer.Length);
                    if (bytesRead > 0)
                    {
                        stream.Write(buffer, 0, bytesRead);
                    }

                    if (bytesRead < buffer.Length)
                    {
                        break;
                    }

                    offset += bytesRead;
                }

                if (TransformPayload(stream))
                {
                    idParameter.Value = id;
                    dataParameter.Value = stream.ToArray();
                    dbCommand.ExecuteNonQuery();
                }
            }
            logger.LogInformation("Completed. Elapsed: {Elapsed}", stopwatch.Elapsed);
            return string.Empty;
        }
    }

    /// <summary>
    /// Rewrites the stream even when nothing changed; the return value tells the caller whether
    /// saving is worthwhile. Passing true for leaveOpen keeps the memory stream usable after each
    /// GZipStream is disposed. Disposing the writer before returning flushes the compressed data.
    /// </summary>
    private static bool TransformPayload(Stream stream)
    {
        var isModified = false;
        stream.Seek(0, SeekOrigin.Begin);
        JObject json;
        using (GZipStream gzipStream = new(stream, CompressionMode.Decompress, true))
        using (JsonTextReader jsonReader = new(new StreamReader(gzipStream)))
        {
            json = JObject.Load(jsonReader);
        }

        // Items sit inside the $values wrapper that Json.NET writes for collections serialized
        // with metadata. A payload without this structure is reported as unchanged.
        var updates = json.Value<JObject>("Updates")?.Value<JArray>("$values");
        if (updates is null)
        {
            return false;
        }

        foreach (var update in updates.Children<JObject>())
        {
            // Both sides are always tried, and |= keeps isModified true once any call adds a cell.
            isModified |= TransformUpdate(update, "OldValue");
            isModified |= TransformUpdate(update, "NewValue");
        }

        stream.Seek(0, SeekOrigin.Begin);
        stream.SetLength(0);
        using (GZipStream gzipStream = new(stream, CompressionMode.Compress, true))
        using (JsonTextWriter jsonWriter = new(new StreamWriter(gzipStream)))
        {
            json.WriteTo(jsonWriter);
        }
        return isModified;
    }

    private static bool TransformUpdate(JObject json, string property)
    {
        var dataRow = json.Value<JObject>(property);
        if (dataRow is null)
        {
            return false;
        }

        // Only cells of the core DataRow type are edited; any other $type, or none, leaves the row
        // alone.
        if (dataRow.Value<string>("$type") != "LordaLin.Imms.Data.DataRow, LordaLin.Imms.Core")
        {
            return false;
        }

        var cells = dataRow.Value<JObject>("Cells")?.Value<JArray>("$values");
        if (cells is null)
        {
            return false;
        }

        // The single | evaluates both TryAddColumn calls, so an EntityUpdate row gets both missing
        // columns in one pass.
        return dataRow.Value<string>("Table") switch
        {
            "EntityUpdate" => TryAddColumn(cells, "AutoProcessorId", null) | TryAddColumn(cells, "TriggerUpdateId", null),
            "SR" => TryAddColumn(cells, "BudgetId", null),
            _ => false,
        };
    }

    /// <summary>
    /// Returns false when the column already has a cell, so running the script again adds no
    /// duplicates. The null value is stored as a JSON null.
    /// </summary>
    private static bool TryAddColumn(JContainer cells, string column, object? value)
    {
        if (cells.Children<JObject>().Any(it => it.Value<string>("Column") == column))
        {
            return false;
        }

        cells.Add(new JObject
        {
            new JProperty("Column", column),
            new JProperty("Value", value)
        });
        return true;
    }
}
