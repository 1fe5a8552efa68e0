/*
 * Copies a lead time profile between its client DTO and its data entity, in both directions. Each
 * Map overload first hands the identity part to EntityWithIdMapper. It then copies the scalar
 * fields directly and sends the user references and the two collections through the shared
 * IMapper. Both overloads write into the output they are given and return that same object.
 */
using LordaLin.Imms.Data.Entities;
using System.Linq;
using Microsoft.EntityFrameworkCore.ChangeTracking;
namespace LordaLin.Imms.Data.Mappers;

internal static class DefaultLeadTimeProfileMapper
{
    internal static LordaLin.Imms.Data.Entities.DefaultLeadTimeProfile Map(LordaLin.Imms.Client.DefaultLeadTimeProfile_DTO input, LordaLin.Imms.Data.Entities.DefaultLeadTimeProfile output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.EntityWithIdMapper.Map((LordaLin.Imms.Client.EntityWithId_DTO)input, (LordaLin.Imms.Data.Entities.EntityWithId)output, mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<LordaLin.Imms.Data.Entities.User>(input.CreatedBy);
        output.Description = input.Description;
        // If the DTO's Devices is null, the null-conditional leaves output.Devices null. Otherwise
        // the result goes into a new ObservableHashSet, which replaces the set the entity held
        // rather than editing it.
        output.Devices = input.Devices?.Map<LordaLin.Imms.Data.Entities.Device>(mapper).ToObservableHashSet();
        output.Name = input.Name;
        output.Rules = input.Rules?.Map<LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule>(mapper).ToObservableHashSet();
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<LordaLin.Imms.Data.Entities.User>(input.UpdatedBy);
        return output;
    }

    internal static LordaLin.Imms.Client.DefaultLeadTimeProfile_DTO Map(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfile input, LordaLin.Imms.Client.DefaultLeadTimeProfile_DTO output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.EntityWithIdMapper.Map((LordaLin.Imms.Data.Entities.EntityWithId)input, (LordaLin.Imms.Client.EntityWithId_DTO)output, mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<LordaLin.Imms.Client.User_DTO>(input.CreatedBy);
        output.Description = input.Description;
        // On the DTO side the collections become fresh arrays, so later changes to the entity's
        // sets do not appear in this output.
        output.Devices = input.Devices?.Map<LordaLin.Imms.Client.Device_DTO>(mapper).ToArray();
        output.Name = input.Name;
        output.Rules = input.Rules?.Map<LordaLin.Imms.Client.DefaultLeadTimeProfileRule_DTO>(mapper).ToArray();
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<LordaLin.Imms.Client.User_DTO>(input.UpdatedBy);
        return output;
    }
}
