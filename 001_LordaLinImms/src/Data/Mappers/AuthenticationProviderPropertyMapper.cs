/*
 * Converts one provider property between a name/value pair and its entity, and builds each pair's
 * key from its owning provider.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class AuthenticationProviderPropertyMapper {
    internal static Entities.AuthenticationProviderProperty Map(KeyValuePair<string, string> input, Entities.AuthenticationProviderProperty output, IMapper mapper) {
        // This is valid only while a provider is being mapped, because the parent's output must be
        // an AuthenticationProvider entity or the cast throws.
        output.Provider = (Entities.AuthenticationProvider) mapper.Context.Parent.Output;
        output.Name = input.Key;
        output.Value = input.Value;

        return output;
    }

    internal static KeyValuePair<string, string> Map(Entities.AuthenticationProviderProperty input, KeyValuePair<string, string> output, IMapper mapper) {
        return new(input.Name, input.Value);
    }

    /// <summary>
    /// Pairing the parent DTO's key with the property name keeps equal names under different
    /// providers distinct.
    /// </summary>
    internal static object MapCompositeKey(KeyValuePair<string, string> input, MappingContext context) {
        return UniqueKey.CompositeOf(UniqueKey.Of((Client.AuthenticationProvider_DTO) context.Parent.Input), input.Key);
    }
}
