/*
 * Specializes the base automatic-transition action so that the task it works on is read from the
 * PM task set and looked up by the inherited TaskId.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Runtime.CompilerServices;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Actions
{
    public class GetCaseAutomaticTransitionAfterPmTaskUpdateAction : GetCaseAutomaticTransitionAction
    {
        public GetCaseAutomaticTransitionAfterPmTaskUpdateAction(IFileManager fileManager) : 
            base(fileManager, Logging.GetLogger<GetCaseAutomaticTransitionAfterPmTaskUpdateAction>())
        {
        }

        /// <summary>
        /// Yields null when no PM task has that id; AsNoTracking keeps the loaded entity out of the
        /// context's change tracking.
        /// </summary>
        protected override async Task<ImmsTask?> GetTaskAsync(DbContext dc, CancellationToken ct)
            => await dc.Set<PMTask>().AsNoTracking()
                .Where(it => it.Id == TaskId).FirstOrDefaultAsync(ct);
    }
}
