/*
 * Holds the segments offered as device list filters and, per segment id, the set of device ids it
 * contains.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models
{
    public record DeviceListFilterSegmentsModel {
        public IList<Segment> Segments { get; init; } = default!;
        public IDictionary<Guid, ImmutableHashSet<long>> DeviceIdsBySegmentId { get; init; } = default!;
    }
}
