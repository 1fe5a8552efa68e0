/*
 * Maps permission definitions between DTOs and entities, and separately turns a user's
 * per-permission grant (Permission_MDTO) into UserPermission rows with their contract links and
 * back. The grant mappings read mapper.Context.Parent, so they work only while a parent User (for
 * grants) or UserPermission (for contract links) is being mapped; the composite keys depend on
 * that parent the same way.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace LordaLin.Imms.Data.Mappers;

internal static class PermissionMapper
{
    internal static Permission Map(Permission_DTO input, Permission output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Category = input.Category;
        output.ContainerRequired = input.ContainerRequired;
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User>(input.CreatedBy);
        output.Description = input.Description;
        output.DisplayName = input.DisplayName;
        output.Entity = input.Entity;
        output.Grouping = input.Grouping;
        output.Mode = input.Mode;
        // As with the other collections, a null DTO list sets the entity's set to null.
        output.Permissions = input.Permissions?.Map<RolePermission>(mapper).ToObservableHashSet();
        output.PersistenceEntity = input.PersistenceEntity;
        output.Scope = input.Scope;
        output.SingleMode = input.SingleMode;
        output.SubCategory = input.SubCategory;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);

        return output;
    }

    internal static Permission_DTO Map(Permission input, Permission_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Category = input.Category;
        output.ContainerRequired = input.ContainerRequired;
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.Description = input.Description;
        output.DisplayName = input.DisplayName;
        output.Entity = input.Entity;
        output.Grouping = input.Grouping;
        output.Mode = input.Mode;
        output.Permissions = input.Permissions?.Map<RolePermission_DTO>(mapper).ToArray();
        output.PersistenceEntity = input.PersistenceEntity;
        output.Scope = input.Scope;
        output.SingleMode = input.SingleMode;
        output.SubCategory = input.SubCategory;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);

        return output;
    }

    internal static object MapCompositeKey(Permission_MDTO input, MappingContext context)
    {
        // Keys a grant by its parent user plus Entity and Mode, so two grants for the same user
        // with equal Entity and Mode get the same key; the parent input must be a User_MDTO or the
        // cast throws.
        return UniqueKey.CompositeOf(UniqueKey.Of((User_MDTO)context.Parent.Input), UniqueKey.CompositeOf(input.Entity, input.Mode));
    }

    internal static object MapCompositeKey(Contract_DTO input, MappingContext context)
    {
        // Keys a contract link by the UserPermission produced for the parent plus the contract, so
        // the parent's output must already be set when the key is taken.
        return UniqueKey.CompositeOf(UniqueKey.Of((UserPermission)context.Parent.Output), UniqueKey.Of(input));
    }

    internal static UserPermission Map(Permission_MDTO input, UserPermission output, IMapper mapper)
    {
        output.User = (User)mapper.Context.Parent.Output;
        output.Entity = input.Entity;
        output.Global = input.Global;
        output.Mode = input.Mode;
        // Duplicate contract Ids are collapsed before mapping, keeping the first: contracts with
        // Ids 5, 5 and 7 yield two UserPermissionContract rows.
        output.Contracts = input.Contracts?.GroupBy(it => it.Id).Select(it => it.First()).Map<UserPermissionContract>(mapper).ToObservableHashSet();

        return output;
    }

    internal static Permission_MDTO Map(UserPermission input, Permission_MDTO output, IMapper mapper)
    {
        output.Entity = input.Entity;
        output.Global = input.Global;
        output.Mode = input.Mode;
        // Groups links by their Contract and keeps one per contract, so the DTO lists each
        // contract once.
        output.Contracts = input.Contracts?.GroupBy(it => it.Contract).Select(it => it.First().Contract).Map<Contract_DTO>(mapper).ToObservableHashSet();

        return output;
    }

    internal static UserPermissionContract Map(Contract_DTO input, UserPermissionContract output, IMapper mapper)
    {
        output.UserPermission = (UserPermission)mapper.Context.Parent.Output;
        output.Contract = mapper.Map<Contract>(input);

        return output;
    }

    internal static Contract_DTO Map(UserPermissionContract input, Contract_DTO output, IMapper mapper)
    {
        // The output argument is ignored; the result is whatever the mapper returns for the linked
        // Contract.
        return mapper.Map<Contract_DTO>(input.Contract);
    }
}
