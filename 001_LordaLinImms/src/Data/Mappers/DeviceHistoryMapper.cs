/*
 * Fills a device history entity from its DTO in the same order as the ToDto direction. Here the
 * field collections become ObservableHashSet instances instead of arrays, so elements that compare
 * equal collapse into one. Null DTO collections leave the entity collection null.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceHistoryMapper
{
    internal static DeviceHistory Map(DeviceHistory_DTO input, DeviceHistory output, IMapper mapper)
    {
       DeviceBaseMapper.Map(input, output, mapper);
        output.ChoiceFields = input.ChoiceFields?.Map<DeviceHistoryChoice>(mapper).ToObservableHashSet();
        output.Device = mapper.Map<Device>(input.Device);
        output.DoubleFields = input.DoubleFields?.Map<DeviceHistoryDouble>(mapper).ToObservableHashSet();
        output.FileFields = input.FileFields?.Map<DeviceHistoryFile>(mapper).ToObservableHashSet();
        // Unlike the other references, which ask IMapper for a fresh object by type, Journal
        // passes the existing output.Journal as the mapping target.
        output.Journal = mapper.Map(input.Journal, output.Journal);
        output.LongFields = input.LongFields?.Map<DeviceHistoryLong>(mapper).ToObservableHashSet();
        output.Previous = mapper.Map<DeviceHistory>(input.Previous);
        output.StringFields = input.StringFields?.Map<DeviceHistoryString>(mapper).ToObservableHashSet();
        output.TimeFields = input.TimeFields?.Map<DeviceHistoryDatetime>(mapper).ToObservableHashSet();

        return output;
    }
}
