/*
 * Copies an authentication provider between its client DTO and its entity form, one method per
 * direction. Both methods first hand the base part to EntityWithIdMapper and then copy the same
 * fields. Only Properties changes shape: it is a set of property entities on one side and a string
 * dictionary on the other, converted element by element through the mapper.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class AuthenticationProviderMapper {
    internal static Entities.AuthenticationProvider Map(Client.AuthenticationProvider_DTO input, Entities.AuthenticationProvider output, IMapper mapper) {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Disabled = input.Disabled;
        output.ExternalUserIdHint = input.ExternalUserIdHint;
        output.ExternalUserIdRegex = input.ExternalUserIdRegex;
        output.ExternalUserSystem = input.ExternalUserSystem;
        output.Invisible = input.Invisible;
        output.LogoutUrl = input.LogoutUrl;
        output.Name = input.Name;
        output.Order = input.Order;
        // A null dictionary yields null Properties rather than an empty set. Otherwise the newly
        // built set replaces the entity's previous one outright, so entries missing from the DTO
        // are not kept.
        output.Properties = input.Properties?.Map<Entities.AuthenticationProviderProperty>(mapper).ToObservableHashSet();
        output.ReactivationPolicy = input.ReactivationPolicy;
        output.Type = input.Type;
        output.UserPrompt = input.UserPrompt;

        return output;
    }

    internal static Client.AuthenticationProvider_DTO Map(Entities.AuthenticationProvider input, Client.AuthenticationProvider_DTO output, IMapper mapper) {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Disabled = input.Disabled;
        output.ExternalUserIdHint = input.ExternalUserIdHint;
        output.ExternalUserIdRegex = input.ExternalUserIdRegex;
        output.ExternalUserSystem = input.ExternalUserSystem;
        output.Invisible = input.Invisible;
        output.LogoutUrl = input.LogoutUrl;
        output.Name = input.Name;
        output.Order = input.Order;
        // ToDictionary throws if two properties share a Name, so each Name must be unique within
        // one provider.
        output.Properties = input.Properties.Map<KeyValuePair<string, string>>(mapper).ToDictionary(it => it.Key, it => it.Value);
        output.ReactivationPolicy = input.ReactivationPolicy;
        output.Type = input.Type;
        output.UserPrompt = input.UserPrompt;

        return output;
    }
}
