/*
 * Maps subscription options that target an invoice state. SRSubscriptionOptionMapper fills the
 * common option fields first. The invoice state is then converted through the injected IMapper
 * into the entity or DTO type, and the supplied output object is returned.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionInvoiceStateMapper
{
    internal static Entities.SRSubscriptionInvoiceState Map(Client.SRSubscriptionInvoiceState_DTO input,
        Entities.SRSubscriptionInvoiceState output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);
        output.State = mapper.Map<Entities.InvoiceState>(input.State);
        return output;
    }

    internal static Client.SRSubscriptionInvoiceState_DTO Map(Entities.SRSubscriptionInvoiceState input,
        Client.SRSubscriptionInvoiceState_DTO output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);
        output.State = mapper.Map<Client.InvoiceState_DTO>(input.State)!;
        return output;
    }
}
