/*
 * Copies a benchmark time metric between client DTO and entity form in both directions. The base
 * part goes through EntityWithIdMapper first, then Description, Disabled, Name and Type are
 * assigned directly, with no nested objects or collections to convert.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class BenchmarkTimeMetricMapper {
    internal static Entities.BenchmarkTimeMetric Map(Client.BenchmarkTimeMetric_DTO input, Entities.BenchmarkTimeMetric output, IMapper mapper) {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Description = input.Description;
        output.Disabled = input.Disabled;
        output.Name = input.Name;
        output.Type = input.Type;

        return output;
    }

    internal static Client.BenchmarkTimeMetric_DTO Map(Entities.BenchmarkTimeMetric input, Client.BenchmarkTimeMetric_DTO output, IMapper mapper) {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Description = input.Description;
        output.Disabled = input.Disabled;
        output.Name = input.Name;
        output.Type = input.Type;

        return output;
    }
}
