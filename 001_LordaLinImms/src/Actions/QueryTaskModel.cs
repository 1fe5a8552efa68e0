/*
 * Carries a task together with its related records; init-only properties can be set only in an
 * object initializer or constructor.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Actions
{
    public class QueryTaskModel
    {

        public ImmsTask Task { get; init; }
        public SR TaskSr { get; init; }
        public Location TaskLocation { get; init; }
        public Device Device { get; init; }
        /// <summary>
        /// A separate Location property from TaskLocation, so the device and the task can hold
        /// different locations.
        /// </summary>
        public Location DeviceLocation { get; init; }
        public WT Wt { get; init; }
        public WorkForm TaskForm { get; init; }


    }
}
