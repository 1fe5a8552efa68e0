/*
 * Converts assets between the client DTOs and the data entities in both directions, with an
 * extended MDTO form layered over the plain DTO form. Each overload first hands the shared fields
 * to AssetBaseMapper, then handles the asset-specific ones. Inbound, the DTO carries custom
 * attribute values as one mixed CustomFieldValues sequence, which is split by runtime type into
 * six typed sets. Outbound, those sets become separate typed arrays. Nested items are converted
 * through the supplied IMapper, and every overload fills and returns the caller's output object.
 */
using System.Linq;

namespace LordaLin.Imms.Data.Mappers;

internal static class AssetMapper
{
    /// <summary>
    /// The cast is what selects the Asset_DTO overload; without it the call would bind back to this
    /// same method and recurse. Non-empty lists are stored as one comma-joined string, so ["A",
    /// "B"] becomes "A,B", while null or empty lists store null.
    /// </summary>
    internal static Entities.Asset Map(Client.Asset_MDTO input, Entities.Asset output, IMapper mapper)
    {
        Map((Client.Asset_DTO)input, output, mapper);
        output.NotPermittedAttributesWithValues = input.NotPermittedAttributesWithValues != null && input.NotPermittedAttributesWithValues.Count > 0
                                                ? string.Join(",", input.NotPermittedAttributesWithValues) 
                                                : null;

        return output;
    }

    internal static Client.Asset_MDTO Map(Entities.Asset input, Client.Asset_MDTO output, IMapper mapper)
    {
        // Only the plain DTO fields are copied back; the joined NotPermittedAttributesWithValues
        // string is not split back onto the MDTO here.
        Map(input, (Client.Asset_DTO)output, mapper);

        return output;
    }

    internal static Entities.Asset Map(Client.Asset_DTO input, Entities.Asset output, IMapper mapper)
    {
        AssetBaseMapper.Map(input, output, mapper);

        // OfType keeps only the items of the given attribute type, so each typed set below takes
        // its own slice of CustomFieldValues, and items that match no type, or are null, are
        // dropped. A null CustomFieldValues leaves all six sets null rather than empty.
        output.ChoiceFields = input.CustomFieldValues?
            .OfType<Client.AssetAttributeChoice_DTO>()
            .Map<Entities.AssetAttributeChoice>(mapper)
            .ToObservableHashSet();

        output.ContractHistories = input.ContractHistories?
            .Map<Entities.AssetContractHistory>(mapper)
            .ToObservableHashSet();

        output.Contracts = input.Contracts?
            .Map<Entities.AssetContract>(mapper)
            .ToObservableHashSet();

        output.DoubleFields = input.CustomFieldValues?
            .OfType<Client.AssetAttributeDouble_DTO>()
            .Map<Entities.AssetAttributeDouble>(mapper)
            .ToObservableHashSet();

        output.FileFields = input.CustomFieldValues?
            .OfType<Client.AssetAttributeFile_DTO>()
            .Map<Entities.AssetAttributeFile>(mapper)
            .ToObservableHashSet();

        output.LongFields = input.CustomFieldValues?
            .OfType<Client.AssetAttributeLong_DTO>()
            .Map<Entities.AssetAttributeLong>(mapper)
            .ToObservableHashSet();

        output.MarkedForPurge = input.MarkedForPurge;
        output.ServiceAgePercent = input.ServiceAgePercent;
        output.ServiceEnd = input.ServiceEnd;
        output.ServiceStart = input.ServiceStart;
        output.ServiceUpdated = input.ServiceUpdated;

        output.StringFields = input.CustomFieldValues?
            .OfType<Client.AssetAttributeString_DTO>()
            .Map<Entities.AssetAttributeString>(mapper)
            .ToObservableHashSet();

        output.TimeFields = input.CustomFieldValues?
            .OfType<Client.AssetAttributeDatetime_DTO>()
            .Map<Entities.AssetAttributeDatetime>(mapper)
            .ToObservableHashSet();

        output.UsefulAgePercent = input.UsefulAgePercent;
        output.UsefulEnd = input.UsefulEnd;
        output.UsefulStart = input.UsefulStart;
        output.UsefulUpdated = input.UsefulUpdated;

        return output;
    }

    internal static Client.Asset_DTO Map(Entities.Asset input, Client.Asset_DTO output, IMapper mapper)
    {
        AssetBaseMapper.Map(input, output, mapper);

        // Null entity collections stay null on the DTO instead of becoming empty arrays. This
        // method fills the typed arrays and does not assign CustomFieldValues.
        output.ChoiceFields = input.ChoiceFields?.Map<Client.AssetAttributeChoice_DTO>(mapper).ToArray();
        output.ContractHistories = input.ContractHistories?.Map<Client.AssetContractHistory_DTO>(mapper).ToArray();
        output.Contracts = input.Contracts?.Map<Client.AssetContract_DTO>(mapper).ToArray();
        output.DoubleFields = input.DoubleFields?.Map<Client.AssetAttributeDouble_DTO>(mapper).ToArray();
        output.FileFields = input.FileFields?.Map<Client.AssetAttributeFile_DTO>(mapper).ToArray();
        output.LongFields = input.LongFields?.Map<Client.AssetAttributeLong_DTO>(mapper).ToArray();
        output.MarkedForPurge = input.MarkedForPurge;
        output.ServiceAgePercent = input.ServiceAgePercent;
        output.ServiceEnd = input.ServiceEnd;
        output.ServiceStart = input.ServiceStart;
        output.ServiceUpdated = input.ServiceUpdated;
        output.StringFields = input.StringFields?.Map<Client.AssetAttributeString_DTO>(mapper).ToArray();
        output.TimeFields = input.TimeFields?.Map<Client.AssetAttributeDatetime_DTO>(mapper).ToArray();
        output.UsefulAgePercent = input.UsefulAgePercent;
        output.UsefulEnd = input.UsefulEnd;
        output.UsefulStart = input.UsefulStart;
        output.UsefulUpdated = input.UsefulUpdated;

        return output;
    }
}
