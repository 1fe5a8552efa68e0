/*
 * Maps a Price both ways between DTO and entity. DataComponentMapper handles the shared component
 * fields, Amount and Currency are copied directly, and the passed-in output is returned.
 */
namespace LordaLin.Imms.Data.Mappers;
using Client = LordaLin.Imms.Client;

internal static class PriceMapper
{
    internal static Entities.Price Map(Client.Price_DTO input, Entities.Price output, IMapper mapper)
    {
        DataComponentMapper.Map(input, output, mapper);
        output.Amount = input.Amount;
        output.Currency = input.Currency;
        return output;
    }

    internal static Client.Price_DTO Map(Entities.Price input, Client.Price_DTO output, IMapper mapper)
    {
        DataComponentMapper.Map(input, output, mapper);
        output.Amount = input.Amount;
        output.Currency = input.Currency;
        return output;
    }
}
