/*
 * Converts asset history records in both directions between the client DTO type and the data
 * entity, filling an existing output object and returning it. Each overload first passes the
 * inherited members to AssetBaseMapper. It then copies scalar values by assignment and routes each
 * referenced object and each typed field collection through the shared IMapper. Field collections
 * become ObservableHashSet on the entity side and arrays on the DTO side.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;
internal static class AssetHistoryMapper
{
    internal static AssetHistory Map(AssetHistory_DTO input, AssetHistory output, IMapper mapper)
    {
        AssetBaseMapper.Map(input, output, mapper);
        output.Asset = mapper.Map<Asset>(input.Asset);
        // The null-conditional leaves ChoiceFields null when the DTO has none, while an empty
        // array yields an empty set. The same holds for each field collection below.
        output.ChoiceFields = input.ChoiceFields?.Map<AssetHistoryChoice>(mapper).ToObservableHashSet();
        output.CustomFieldsMissing = input.CustomFieldsMissing;
        output.DoubleFields = input.DoubleFields?.Map<AssetHistoryDouble>(mapper).ToObservableHashSet();
        output.FileFields = input.FileFields?.Map<AssetHistoryFile>(mapper).ToObservableHashSet();
        // Unlike the other references, this call passes the current output.Journal to the mapper
        // as the target, along with the source.
        output.Journal = mapper.Map<Journal_DTO, Journal>(input.Journal, output.Journal);
        output.LongFields = input.LongFields?.Map<AssetHistoryLong>(mapper).ToObservableHashSet();
        output.Previous = mapper.Map<AssetHistory>(input.Previous);
        output.StringFields = input.StringFields?.Map<AssetHistoryString>(mapper).ToObservableHashSet();
        output.TimeFields = input.TimeFields?.Map<AssetHistoryDatetime>(mapper).ToObservableHashSet();
        return output;
    }
    internal static AssetHistory_DTO Map(AssetHistory input, AssetHistory_DTO output, IMapper mapper)
    {
        AssetBaseMapper.Map(input, output, mapper);
        output.Asset = mapper.Map<Asset_DTO>(input.Asset);
        output.ChoiceFields = input.ChoiceFields?.Map<AssetHistoryChoice_DTO>(mapper).ToArray();
        output.CustomFieldsMissing = input.CustomFieldsMissing;
        output.DoubleFields = input.DoubleFields?.Map<AssetHistoryDouble_DTO>(mapper).ToArray();
        output.FileFields = input.FileFields?.Map<AssetHistoryFile_DTO>(mapper).ToArray();
        output.Journal = mapper.Map<Journal_DTO>(input.Journal);
        output.LongFields = input.LongFields?.Map<AssetHistoryLong_DTO>(mapper).ToArray();
        output.Previous = mapper.Map<AssetHistory_DTO>(input.Previous);
        output.StringFields = input.StringFields?.Map<AssetHistoryString_DTO>(mapper).ToArray();
        output.TimeFields = input.TimeFields?.Map<AssetHistoryDatetime_DTO>(mapper).ToArray();
        return output;
    }
}
