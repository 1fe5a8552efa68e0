/*
 * Converts a design connector profile between DTO and entity. EntityWithIdMapper sets identity
 * first. Then Created, Updated, Description, Disabled, Name and Uuid are copied, the two users go
 * through IMapper, and the DrawingSets and ElementRules collections pass through the collection
 * Map extension with the same mapper.
 */
using LordaLin.Imms.Data.Entities;
using System.Linq;
using Microsoft.EntityFrameworkCore.ChangeTracking;
namespace LordaLin.Imms.Data.Mappers;

internal static class DesignConnectorProfileMapper
{
    internal static LordaLin.Imms.Data.Entities.DesignConnectorProfile Map(LordaLin.Imms.Client.DesignConnectorProfile_DTO input, LordaLin.Imms.Data.Entities.DesignConnectorProfile output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.EntityWithIdMapper.Map((LordaLin.Imms.Client.EntityWithId_DTO)input, (LordaLin.Imms.Data.Entities.EntityWithId)output, mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<LordaLin.Imms.Data.Entities.User>(input.CreatedBy);
        output.Description = input.Description;
        output.Disabled = input.Disabled;
        // Null collections stay null on the entity. Otherwise each becomes a new
        // ObservableHashSet, an EF Core set that raises change notifications, and replaces the
        // entity's earlier set instead of merging into it.
        output.DrawingSets = input.DrawingSets?.Map<LordaLin.Imms.Data.Entities.DrawingSet>(mapper).ToObservableHashSet();
        output.ElementRules = input.ElementRules?.Map<LordaLin.Imms.Data.Entities.DesignConnectorElementRule>(mapper).ToObservableHashSet();
        output.Name = input.Name;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<LordaLin.Imms.Data.Entities.User>(input.UpdatedBy);
        output.Uuid = input.Uuid;
        return output;
    }

    internal static LordaLin.Imms.Client.DesignConnectorProfile_DTO Map(LordaLin.Imms.Data.Entities.DesignConnectorProfile input, LordaLin.Imms.Client.DesignConnectorProfile_DTO output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.EntityWithIdMapper.Map((LordaLin.Imms.Data.Entities.EntityWithId)input, (LordaLin.Imms.Client.EntityWithId_DTO)output, mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<LordaLin.Imms.Client.User_DTO>(input.CreatedBy);
        output.Description = input.Description;
        output.Disabled = input.Disabled;
        // On the DTO side both collections become arrays, so the DTO holds a fixed-length snapshot
        // that cannot be added to like the entity's sets.
        output.DrawingSets = input.DrawingSets?.Map<LordaLin.Imms.Client.DrawingSet_DTO>(mapper).ToArray();
        output.ElementRules = input.ElementRules?.Map<LordaLin.Imms.Client.DesignConnectorElementRule_DTO>(mapper).ToArray();
        output.Name = input.Name;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<LordaLin.Imms.Client.User_DTO>(input.UpdatedBy);
        output.Uuid = input.Uuid;
        return output;
    }
}
