/*
 * Maps SRCategoryAttribute between its entity, its client _DTO form and the extended _MDTO form.
 * The _MDTO overloads first run the _DTO overload on the same objects and then add only
 * StateBehaviors, so the members shared with _DTO are maintained in one place. Each direction
 * starts with EavAssociationMapper for the base association members. Collections become observable
 * hash sets on the entity side and arrays on the client side, and a null collection stays null
 * because of the null-conditional operator.
 */
using System.Linq;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRCategoryAttributeMapper
{
    public static SRCategoryAttribute Map(SRCategoryAttribute_MDTO input, SRCategoryAttribute output, IMapper mapper)
    {
        // The cast selects the _DTO overload; without it, overload resolution would pick this same
        // method again and recurse without end.
        Map((SRCategoryAttribute_DTO)input, output, mapper);
        output.StateBehaviors = input.StateBehaviors?.Map<SRCategoryAttributeStateBehavior>(mapper).ToObservableHashSet();
        return output;
    }

    public static SRCategoryAttribute_MDTO Map(SRCategoryAttribute input, SRCategoryAttribute_MDTO output, IMapper mapper)
    {
        // State behaviours are added on top of the _DTO mapping; clients receive a plain array.
        Map(input, (SRCategoryAttribute_DTO)output, mapper);
        output.StateBehaviors = input.StateBehaviors?.Map<Client.SRCategoryAttributeStateBehavior_DTO>(mapper).ToArray();
        return output;
    }

    public static SRCategoryAttribute Map(SRCategoryAttribute_DTO input, SRCategoryAttribute output, IMapper mapper)
    {
        EavAssociationMapper.Map(input, output, mapper);
        output.Category = mapper.Map<Data.Entities.SRCategory>(input.Category);
        output.ChoiceConditions = input.ChoiceConditions?.Map<SRCategoryAttributeCondition>(mapper).ToObservableHashSet();
        output.Contract = mapper.Map<Data.Entities.Contract>(input.Contract);
        output.SymptomCondition = mapper.Map<Entities.SRCategoryAttributeSymptomCondition>(input.SymptomCondition);
        return output;
    }

    public static SRCategoryAttribute_DTO Map(SRCategoryAttribute input, SRCategoryAttribute_DTO output, IMapper mapper)
    {
        EavAssociationMapper.Map(input, output, mapper);
        output.Category = mapper.Map<Client.SRCategory_DTO>(input.Category);
        output.ChoiceConditions = input.ChoiceConditions?.Map<Client.SRCategoryAttributeCondition_DTO>(mapper).ToArray();
        output.Contract = mapper.Map<Client.Contract_DTO>(input.Contract);
        output.SymptomCondition = mapper.Map<Client.SRCategoryAttributeSymptomCondition_DTO>(input.SymptomCondition);
        return output;
    }
}
