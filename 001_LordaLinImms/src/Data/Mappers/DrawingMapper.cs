/*
 * Converts a drawing between its entity and two client forms, Drawing_DTO and Drawing_MDTO, in
 * both directions. The _MDTO overloads cast to Drawing_DTO and delegate, so both forms get the
 * same fields, and a field added to the DTO pair also reaches the _MDTO path with no extra code.
 * Each DTO overload sets the id fields through EntityWithIdMapper, converts references and the
 * device list through the mapper, and copies scalars directly; ToArray from System.Linq builds the
 * DTO device array.
 */
using System.Linq;

namespace LordaLin.Imms.Data.Mappers;

internal static class DrawingMapper
{
    /// <summary>
    /// The cast only selects the Drawing_DTO overload below; the same entity object is filled and
    /// then returned.
    /// </summary>
    internal static Entities.Drawing Map(Client.Drawing_MDTO input, Entities.Drawing output, IMapper mapper)
    {
        Map((Client.Drawing_DTO)input, output, mapper);
        return output;
    }

    internal static Client.Drawing_MDTO Map(Entities.Drawing input, Client.Drawing_MDTO output, IMapper mapper)
    {
        // Returns output still typed as _MDTO, so callers keep the more specific type.
        Map(input, (Client.Drawing_DTO)output, mapper);
        return output;
    }

    internal static Entities.Drawing Map(Client.Drawing_DTO input, Entities.Drawing output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.AllowSrPlacement = input.AllowSrPlacement;
        output.Category = mapper.Map<Entities.DrawingCategory>(input.Category);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Entities.User>(input.CreatedBy);
        output.Description = input.Description;
        // Unlike the other references, this one passes the entity's current Designator to the
        // mapper as the target, so the mapper maps into that existing object instead of being
        // asked for a fresh one; the reverse direction below requests a new DTO.
        output.Designator = mapper.Map(input.Designator, output.Designator);
        // A null device list stays null; otherwise each entry is converted and collected into a
        // new observable hash set that replaces the old one.
        output.Devices = input.Devices?.Map<Entities.DrawingDeviceName>(mapper).ToObservableHashSet();
        output.DrawingSet = mapper.Map<Entities.DrawingSet>(input.DrawingSet);
        output.FileMetaData = mapper.Map<Entities.FileMetaData>(input.FileMetaData);
        output.FileName = input.FileName;
        output.FileType = input.FileType;
        output.LastModified = input.LastModified;
        output.Location = mapper.Map<Entities.Location>(input.Location);
        output.ModelName = input.ModelName;
        output.ModelVersion = input.ModelVersion;
        output.ModelVersionDate = input.ModelVersionDate;
        output.Name = input.Name;
        output.ProjectName = input.ProjectName;
        output.TotalDeviceCount = input.TotalDeviceCount;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<Entities.User>(input.UpdatedBy);
        output.Urn = input.Urn;
        output.Uuid = input.Uuid;
        return output;
    }

    internal static Client.Drawing_DTO Map(Entities.Drawing input, Client.Drawing_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.AllowSrPlacement = input.AllowSrPlacement;
        output.Category = mapper.Map<Client.DrawingCategory_DTO>(input.Category);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Client.User_DTO>(input.CreatedBy);
        output.Description = input.Description;
        output.Designator = mapper.Map<Client.DrawingDesignator_DTO>(input.Designator);
        output.Devices = input.Devices?.Map<Client.DrawingDeviceName_DTO>(mapper).ToArray();
        output.DrawingSet = mapper.Map<Client.DrawingSet_DTO>(input.DrawingSet);
        output.FileMetaData = mapper.Map<Client.FileMetaData_DTO>(input.FileMetaData);
        output.FileName = input.FileName;
        output.FileType = input.FileType;
        output.LastModified = input.LastModified;
        output.Location = mapper.Map<Client.Location_DTO>(input.Location);
        output.ModelName = input.ModelName;
        output.ModelVersion = input.ModelVersion;
        output.ModelVersionDate = input.ModelVersionDate;
        output.Name = input.Name;
        output.ProjectName = input.ProjectName;
        output.TotalDeviceCount = input.TotalDeviceCount;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<Client.User_DTO>(input.UpdatedBy);
        output.Urn = input.Urn;
        output.Uuid = input.Uuid;
        return output;
    }
}
