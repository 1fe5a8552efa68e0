/*
 * Copies a billable labor entry between client DTO and entity form in both directions, with the
 * base part handled first by EntityWithIdMapper. Activity, Category and Update are converted
 * through the mapper into the target side's types. The remaining fields, Uuid included, are
 * assigned directly.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class BillableLaborMapper {
    internal static Entities.BillableLabor Map(Client.BillableLabor_DTO input, Entities.BillableLabor output, IMapper mapper) {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Activity = mapper.Map<Entities.Activity>(input.Activity);
        output.Category = mapper.Map<Entities.LaborCategory>(input.Category);
        output.Description = input.Description;
        output.Disabled = input.Disabled;
        output.Duration = input.Duration;
        // In this direction HourlyRate goes through the two-argument Map, with the entity's
        // existing price value passed as the target.
        output.HourlyRate = mapper.Map(input.HourlyRate, output.HourlyRate);
        output.Rate = input.Rate;
        output.Update = mapper.Map<Entities.ImmsEntityUpdate>(input.Update);
        output.Uuid = input.Uuid;

        return output;
    }

    internal static Client.BillableLabor_DTO Map(Entities.BillableLabor input, Client.BillableLabor_DTO output, IMapper mapper) {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Activity = mapper.Map<Client.Activity_DTO>(input.Activity);
        output.Category = mapper.Map<Client.LaborCategory_DTO>(input.Category);
        output.Description = input.Description;
        output.Disabled = input.Disabled;
        output.Duration = input.Duration;
        // Here HourlyRate is mapped by target type alone into a Price_DTO, so the two directions
        // use different Map overloads for the same field.
        output.HourlyRate = mapper.Map<Client.Price_DTO>(input.HourlyRate);
        output.Rate = input.Rate;
        output.Update = mapper.Map<Client.ImmsEntityUpdate_DTO>(input.Update);
        output.Uuid = input.Uuid;

        return output;
    }
}
