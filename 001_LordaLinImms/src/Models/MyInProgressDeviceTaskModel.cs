/*
 * Init-only row pairing an id and task template type name with a count.
 */
namespace LordaLin.Imms.Models
{
    public sealed class MyInProgressDeviceTaskModel
    {
        public long Id { get; init; }
        public string TaskTemplateTypeName { get; init; } = null!;
        public int Count { get; init; }
    }
}
