/*
 * Converts entity updates between stored and DTO forms in both directions. Each Map fills the
 * shared base fields and converts the user references, group and previous update through the
 * mapper. It maps the attached files element by element and copies the remaining fields, such as
 * change data, deletion and rejection flags and timestamps, unchanged. Only the DTO-to-stored
 * direction links each mapped file back to its owning update. EntityUpdateWithStateMapper reuses
 * both methods for its subtype.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using System.Linq;

namespace LordaLin.Imms.Data.Mappers;

static class EntityUpdateMapper
{
    internal static EntityUpdate Map(EntityUpdate_DTO input, EntityUpdate output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // Changes is assigned directly rather than through the mapper, so if it is a reference
        // type both objects share the same instance.
        output.Changes = input.Changes;
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User>(input.CreatedBy);
        output.Deleted = input.Deleted;
        output.Description = input.Description;
        output.EffectiveTime = input.EffectiveTime;
        // Each mapped file has its Update pointed at this output before the set is built, so the
        // stored files refer to the update that owns them. When the caller passes an
        // EntityUpdateWithState, that object is the one referenced. A null Files list stays null
        // and sets no back-references.
        output.Files = input.Files?.Map<UpdateFile>(mapper).Select(it =>
        {
            it.Update = output;
            return it;
        }).ToObservableHashSet();
        output.Group = mapper.Map<EntityUpdateGroup>(input.Group);
        output.HighlightedBy = mapper.Map<User>(input.HighlightedBy);
        output.LastModified = input.LastModified;
        // The previous update is handed to the mapper as a whole EntityUpdate, so it is converted
        // as a full object rather than copied field by field here.
        output.PreviousUpdate = mapper.Map<EntityUpdate>(input.PreviousUpdate);
        output.Rejected = input.Rejected;
        output.RejectionReason = input.RejectionReason;
        output.Relationship = input.Relationship;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
        output.Uuid = input.Uuid;
        return output;
    }

    internal static EntityUpdate_DTO Map(EntityUpdate input, EntityUpdate_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Changes = input.Changes;
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.Deleted = input.Deleted;
        output.Description = input.Description;
        output.EffectiveTime = input.EffectiveTime;
        // No back-reference is set in this direction; files are only mapped and collected into an
        // array.
        output.Files = input.Files?.Map<UpdateFile_DTO>(mapper).ToArray();
        output.Group = mapper.Map<EntityUpdateGroup_DTO>(input.Group);
        output.HighlightedBy = mapper.Map<User_DTO>(input.HighlightedBy);
        output.LastModified = input.LastModified;
        output.PreviousUpdate = mapper.Map<EntityUpdate_DTO>(input.PreviousUpdate);
        output.Rejected = input.Rejected;
        output.RejectionReason = input.RejectionReason;
        output.Relationship = input.Relationship;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);
        output.Uuid = input.Uuid;
        return output;
    }
}
