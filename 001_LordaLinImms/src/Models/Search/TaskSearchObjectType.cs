/*
 * Kinds of task a search covers: device tasks or PM tasks.
 */
namespace LordaLin.Imms.Models.Search
{
    public enum TaskSearchObjectType
    {
        DeviceTask,
        PmTask
    }
}
