/*
 * Maps subscription options that target an invoice state reason. The common option fields come
 * from SRSubscriptionOptionMapper. The reason is then converted through the injected IMapper into
 * the target side's type, and the output object the caller passed in is filled and returned.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionInvoiceStateReasonMapper
{
    internal static Entities.SRSubscriptionInvoiceStateReason Map(Client.SRSubscriptionInvoiceStateReason_DTO input,
        Entities.SRSubscriptionInvoiceStateReason output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);
        output.Reason = mapper.Map<Entities.InvoiceStateReason>(input.Reason);
        return output;
    }

    internal static Client.SRSubscriptionInvoiceStateReason_DTO Map(Entities.SRSubscriptionInvoiceStateReason input,
        Client.SRSubscriptionInvoiceStateReason_DTO output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);
        output.Reason = mapper.Map<Client.InvoiceStateReason_DTO>(input.Reason)!;
        return output;
    }
}
