/*
 * Runs a list of named async delete operations one at a time, in list order, awaiting each before
 * starting the next. It times each one with the stopwatch the caller supplies and logs only those
 * slower than the threshold. A failure is logged and skipped, unless throwOnError is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Utility
{
    internal static class DeleteOperationRunner
    {
        internal static async Task ExecuteAsync(
            ILogger logger,
            TimeSpan loggingThreshold,
            string slowLogMessageTemplate,
            List<(string EntityName, Func<Task<int>> Operation)> entityOperations,
            Stopwatch stepWatch,
            bool throwOnError = false)
        {
            foreach (var (entityName, operation) in entityOperations)
            {
                try
                {
                    // Restarting per operation makes Elapsed cover only this operation, not the
                    // whole loop or the caller's earlier steps.
                    stepWatch.Restart();
                    var affectedRows = await operation();
                    // The template receives three values in this order: affected row count, entity
                    // name, elapsed time.
                    if (stepWatch.Elapsed > loggingThreshold)
                        logger.LogInformation(
                            slowLogMessageTemplate,
                            affectedRows,
                            entityName,
                            stepWatch.Elapsed);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Error deleting {EntityName} records", entityName);
                    // Rethrowing leaves the remaining operations unrun; without the flag the loop
                    // moves on to the next entity.
                    if (throwOnError) throw;
                }
            }
        }
    }
}
