/*
 * Keeps crash logs: it adds them, deletes one or many, and loads and counts them asynchronously,
 * and it turns one log into file text synchronously. CrashCountChanged announces changes to the
 * stored logs and carries CrashLogsChangedEventArgs.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities
{
    public interface ICrashManager
    {
        event EventHandler<CrashLogsChangedEventArgs> CrashCountChanged;

        Task AddAsync(CrashLog crashLog, CancellationToken ct = default);

        Task DeleteAsync(CrashLog crashLog, CancellationToken ct = default);

        Task DeleteAsync(IEnumerable<CrashLog> crashLogs, CancellationToken ct = default);

        Task<List<CrashLog>> LoadAsync(CancellationToken ct = default);

        Task<int> CountCrashLogsAsync(CancellationToken ct = default);

        string GenerateCrashLogFileData(CrashLog crashLog);
    }
}
