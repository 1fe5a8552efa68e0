/*
 * Links a device to a state and task template, with an optional order, fixed after initialization.
 */
namespace LordaLin.Imms.Models
{
    public class DeviceStatusModel
    {
        public long DeviceId { get; init; }
        public long StateId { get; init; }
        public long TaskTemplateId { get; init; }
        public string Name { get; init; } = default!;
        public int? Order { get; init; } = default!;
    }
}
