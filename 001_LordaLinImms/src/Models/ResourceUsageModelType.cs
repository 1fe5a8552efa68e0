/*
 * Kinds of resource usage model: material or miscellaneous usage.
 */
namespace LordaLin.Imms.Models
{
    public enum ResourceUsageModelType
    {
        MaterialUsage,
        MiscellaneousUsage
    }
}
