/*
 * Maps SR states, where the MDTO form extends the plain DTO with required PM task states and
 * required WT states. The MDTO overloads first run the plain overloads, which delegate to
 * EntityStateMapper, and then add the extra fields. The entity stores WT states only as string
 * ids, and the DTO side rebuilds them as reference-only stubs.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRStateMapper
{
    internal static Entities.SRState Map(Client.SRState_MDTO input,
        Entities.SRState output,
        IMapper mapper)
    {
        // The cast selects the plain-DTO overload. Without it, overload resolution would pick this
        // same method and it would call itself without end.
        Map((Client.SRState_DTO)input, output, mapper);

        output.RequiredPmTaskStates = input.RequiredPMTaskStates;
        // Each WT state is reduced to its Id as text, so Id 42 becomes "42". A null list stays
        // null.
        output.RequiredWtStateIds = input.RequiredWTStates?.Select(it => it.Id.ToString()).ToObservableHashSet();
        return output;
    }

    internal static Client.SRState_MDTO Map(Entities.SRState input, Client.SRState_MDTO output, IMapper mapper)
    {
        // The cast is needed for the same reason: it routes to the plain overload and avoids
        // recursing into this one.
        Map(input, (Client.SRState_DTO)output, mapper);

        output.RequiredPMTaskStates = input.RequiredPmTaskStates;
        // long.Parse turns "42" back into Id 42 and throws if the text is not a valid long. Each
        // stub carries only the id, flagged ReferenceOnly.
        output.RequiredWTStates = input.RequiredWtStateIds?.Select(it => new Client.WTState_DTO { Id = long.Parse(it), ReferenceOnly = true }).ToArray();
        return output;
    }

    internal static Entities.SRState Map(Client.SRState_DTO input,
        Entities.SRState output,
        IMapper mapper)
    {
        EntityStateMapper.Map(input, output, mapper);
        return output;
    }

    internal static Client.SRState_DTO Map(Entities.SRState input, Client.SRState_DTO output, IMapper mapper)
    {
        EntityStateMapper.Map(input, output, mapper);
        return output;
    }
}
