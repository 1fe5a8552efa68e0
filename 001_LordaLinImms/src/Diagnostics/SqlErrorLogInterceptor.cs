/*
 * Writes failed database commands to the log as the error message followed by the command text,
 * with each parameter value written in place of its name. EF Core calls CommandFailed or
 * CommandFailedAsync, and both feed the same LogError. Cancelled commands are skipped.
 */
using System.Data;
using System.Data.Common;
using System.Text;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Diagnostics;

public sealed class SqlErrorLogInterceptor : DbCommandInterceptor
{
    private readonly ILogger logger = Logging.GetLogger<SqlErrorLogInterceptor>();

    public override void CommandFailed(DbCommand command, CommandErrorEventData eventData)
    {
        this.LogError(eventData);
    }

    public override Task CommandFailedAsync(DbCommand command, CommandErrorEventData eventData, CancellationToken cancellationToken = default)
    {
        this.LogError(eventData);
        return Task.CompletedTask;
    }

    private void LogError(CommandErrorEventData eventData)
    {
        // The type test also matches subclasses such as TaskCanceledException, so those failures
        // are skipped too.
        if (eventData.Exception is OperationCanceledException)
        {
            return;
        }

        var log = new StringBuilder();

        if (eventData.Exception is not null)
        {
            log.AppendLine(eventData.Exception.Message);
        }

        // Names are replaced in descending order so that a longer name is handled before any
        // prefix of it. For example, @p10 is replaced before @p1, so @p1 cannot rewrite the start
        // of @p10. Null and DBNull become NULL, String-typed values are wrapped in single quotes,
        // and other values use ToString.
        var sqlScript = eventData.Command.Parameters
            .Cast<DbParameter>()
            .OrderByDescending(p => p.ParameterName)
            .ThenByDescending(p => p.ParameterName.Length)
            .Aggregate(eventData.Command.CommandText, (it, p) => it.Replace(
                p.ParameterName,
                p.Value is null or DBNull
                    ? "NULL"
                    : p.DbType == DbType.String
                        ? $"'{p.Value}'"
                        : p.Value.ToString()));

        log.Append(sqlScript).AppendLine();

        this.logger.LogError("{Error}", log.ToString());
    }
}
