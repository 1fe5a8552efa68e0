/*
 * A resource that can record the update it belongs to; EF Core pairs UpdateId with Update by name.
 */
namespace LordaLin.Imms.Data.Entities
{
    public abstract class ResourceUsage: ResourceBase
    {
        private ImmsEntityUpdate? _update;

        public long? UpdateId { get; set; }
        public ImmsEntityUpdate? Update { get => _update; set => SetProperty(ref _update, value); }
    }
}
