/*
 * Copies a drawing set's fields between its client DTO and its data entity, with one method for
 * each direction. Each method writes into the output object the caller passes in and returns that
 * same object. Both methods first let EntityWithIdMapper fill the shared identity fields. They
 * then copy scalar fields directly and hand each referenced object to the IMapper, which converts
 * it to the matching type on the other side.
 */
using System.Linq;
using LordaLin.Imms.Client;

// ReSharper disable once CheckNamespace
namespace LordaLin.Imms.Data.Mappers;

internal static class DrawingSetMapper
{
    internal static Entities.DrawingSet Map(DrawingSet_DTO input, Entities.DrawingSet output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // A null Contracts collection stays null rather than becoming empty. Otherwise each
        // element is converted through the mapper and gathered into an observable hash set for the
        // entity.
        output.Contracts = input.Contracts?.Map<Entities.DrawingSetContract>(mapper).ToObservableHashSet();
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Entities.User>(input.CreatedBy);
        output.Description = input.Description;
        output.DesignConnector = mapper.Map<Entities.DesignConnectorProfile>(input.DesignConnector);
        output.Disabled = input.Disabled;
        output.Drawings = input.Drawings?.Map<Entities.Drawing>(mapper).ToObservableHashSet();
        output.LastModified = input.LastModified;
        output.Location = mapper.Map<Entities.Location>(input.Location);
        output.MarkedForPurge = input.MarkedForPurge;
        output.Name = input.Name;
        output.RootDevice = mapper.Map<Entities.Device>(input.RootDevice);
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<Entities.User>(input.UpdatedBy);
        return output;
    }

    internal static DrawingSet_DTO Map(Entities.DrawingSet input, DrawingSet_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // The DTO side gets arrays instead of the entity's observable sets. A null collection
        // still maps to null.
        output.Contracts = input.Contracts?.Map<DrawingSetContract_DTO>(mapper).ToArray();
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.Description = input.Description;
        output.DesignConnector = mapper.Map<DesignConnectorProfile_DTO>(input.DesignConnector);
        output.Disabled = input.Disabled;
        output.Drawings = input.Drawings?.Map<Drawing_DTO>(mapper).ToArray();
        output.LastModified = input.LastModified;
        output.Location = mapper.Map<Location_DTO>(input.Location);
        output.MarkedForPurge = input.MarkedForPurge;
        output.Name = input.Name;
        output.RootDevice = mapper.Map<Device_DTO>(input.RootDevice);
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);
        return output;
    }
}
