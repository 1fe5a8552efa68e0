using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Actions
{
    /// <summary>
    /// Implements the snapshot of the local reset for a PM task update.
    /// </summary>
    public sealed class ResetPmTaskSnapshot : PmTaskUpdateSnapshot<PMTaskReset>
    {
        /// <summary>
        /// Gets the description of the local update.
        /// </summary>
        public override string Description =>
            $"PM Task Reset: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
    }
}
