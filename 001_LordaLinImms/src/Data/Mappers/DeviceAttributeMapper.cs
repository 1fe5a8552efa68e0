/*
 * Maps device attributes between client and entity forms at two levels. The DTO overloads copy the
 * general attribute fields through the shared attribute mapper and add the contract and
 * history-file collections. The MDTO overloads first run the matching DTO overload, then add the
 * global flag and the condition, location-choice and location-type collections. Every collection
 * is mapped element by element with the IMapper, and a null source collection leaves the target
 * property null.
 */
namespace LordaLin.Imms.Data.Mappers;

using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

internal static class DeviceAttributeMapper
{
    internal static LordaLin.Imms.Data.Entities.DeviceAttribute Map(
        LordaLin.Imms.Client.DeviceAttribute_MDTO input,
        LordaLin.Imms.Data.Entities.DeviceAttribute output,
        IMapper mapper)
    {
        // The cast makes this call bind to the DTO overload. Without it, the arguments would match
        // this MDTO overload again and the method would call itself without end.
        Map((LordaLin.Imms.Client.DeviceAttribute_DTO)input, output, mapper);
        // The MDTO's ChoiceConditions feeds the entity's ConditionChoices. The reverse overload
        // swaps these names back.
        output.ConditionChoices = input.ChoiceConditions?.Map<LordaLin.Imms.Data.Entities.DeviceAttributeConditionChoice>(mapper).ToObservableHashSet();
        output.Global = input.Global;
        output.LocationChoiceConditions = input.LocationChoiceConditions?.Map<LordaLin.Imms.Data.Entities.DeviceAttributeLocationChoice>(mapper).ToObservableHashSet();
        output.LocationTypes = input.LocationTypes?.Map<LordaLin.Imms.Data.Entities.DeviceAttributeLocationType>(mapper).ToObservableHashSet();
        return output;
    }

    internal static LordaLin.Imms.Client.DeviceAttribute_MDTO Map(
        LordaLin.Imms.Data.Entities.DeviceAttribute input,
        LordaLin.Imms.Client.DeviceAttribute_MDTO output,
        IMapper mapper)
    {
        Map(input, (LordaLin.Imms.Client.DeviceAttribute_DTO)output, mapper);
        // On the client side these collections become ObservableHashSet instances, while the
        // DTO-level Contracts and HistoryFiles below become arrays.
        output.ChoiceConditions = input.ConditionChoices?.Map<LordaLin.Imms.Client.DeviceAttributeConditionChoice_DTO>(mapper).ToObservableHashSet();
        output.Global = input.Global;
        output.LocationChoiceConditions = input.LocationChoiceConditions?.Map<LordaLin.Imms.Client.DeviceAttributeLocationChoice_DTO>(mapper).ToObservableHashSet();
        output.LocationTypes = input.LocationTypes?.Map<LordaLin.Imms.Client.DeviceAttributeLocationType_DTO>(mapper).ToObservableHashSet();
        return output;
    }

    internal static LordaLin.Imms.Data.Entities.DeviceAttribute Map(
        LordaLin.Imms.Client.DeviceAttribute_DTO input,
        LordaLin.Imms.Data.Entities.DeviceAttribute output,
        IMapper mapper)
    {
        EavAttributeMapper.Map(input, output, mapper);
        // On the entity side every collection is wrapped in an ObservableHashSet from EF Core
        // change tracking, so later adds and removes on it raise change notifications.
        output.Contracts = input.Contracts?.Map<LordaLin.Imms.Data.Entities.DeviceAttributeContract>(mapper).ToObservableHashSet();
        output.HistoryFiles = input.HistoryFiles?.Map<LordaLin.Imms.Data.Entities.DeviceHistoryFile>(mapper).ToObservableHashSet();
        return output;
    }

    internal static LordaLin.Imms.Client.DeviceAttribute_DTO Map(
        LordaLin.Imms.Data.Entities.DeviceAttribute input,
        LordaLin.Imms.Client.DeviceAttribute_DTO output,
        IMapper mapper)
    {
        EavAttributeMapper.Map(input, output, mapper);
        // The DTO side gets plain arrays here. A null Contracts or HistoryFiles on the entity
        // leaves the DTO property null rather than producing an empty array.
        output.Contracts = input.Contracts?.Map<LordaLin.Imms.Client.DeviceAttributeContract_DTO>(mapper).ToArray();
        output.HistoryFiles = input.HistoryFiles?.Map<LordaLin.Imms.Client.DeviceHistoryFile_DTO>(mapper).ToArray();
        return output;
    }
}
