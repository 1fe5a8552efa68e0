/*
 * Wraps a list of device ids as a data action whose Execute passes them, with the context and
 * token, to ResolveOpenProblemCasesCountAsync.
 */
using LordaLin.Imms.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LordaLin.Imms.Actions
{
    public class GetOpenProblemCasesCountAction : DeviceAction, IDataAction<Dictionary<long, int>>
    {
        /// <summary>
        /// A null list throws ArgumentNullException, but an empty list is accepted.
        /// </summary>
        public GetOpenProblemCasesCountAction(List<long> deviceIds) { this.deviceIds = deviceIds ?? throw new ArgumentNullException(nameof(deviceIds)); }

        readonly List<long> deviceIds;
        public Task<Dictionary<long,int>> Execute(DataContext dc, System.Threading.CancellationToken ct = default)
        {
            return ResolveOpenProblemCasesCountAsync(dc, deviceIds, ct);
        }
    }
}
