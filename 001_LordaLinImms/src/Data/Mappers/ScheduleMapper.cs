/*
 * Copies schedule recurrence settings between DTO and entity after the data-component base
 * mapping. Both directions assign the same seven fields directly, with no nested mapping through
 * the mapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class ScheduleMapper
{
	internal static Schedule Map(Schedule_DTO input, Schedule output, IMapper mapper)
	{
		DataComponentMapper.Map(input, output, mapper);
		// Plain assignment means that if any of these fields is a reference type, the output
		// shares the object held by the input.
		output.DaysPattern = input.DaysPattern;
		output.EndDate = input.EndDate;
		output.MaxOccurrences = input.MaxOccurrences;
		output.MinuteOfDay = input.MinuteOfDay;
		output.Pattern = input.Pattern;
		output.RecurrenceType = input.RecurrenceType;
		output.StartDate = input.StartDate;
		return output;
	}

	internal static Schedule_DTO Map(Schedule input, Schedule_DTO output, IMapper mapper)
	{
		DataComponentMapper.Map(input, output, mapper);
		output.DaysPattern = input.DaysPattern;
		output.EndDate = input.EndDate;
		output.MaxOccurrences = input.MaxOccurrences;
		output.MinuteOfDay = input.MinuteOfDay;
		output.Pattern = input.Pattern;
		output.RecurrenceType = input.RecurrenceType;
		output.StartDate = input.StartDate;
		return output;
	}
}
