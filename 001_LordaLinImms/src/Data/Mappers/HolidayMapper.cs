/*
 * Translates holiday records between the DTO and the entity in both directions. After
 * EntityWithIdMapper copies the id fields, the owning calendar is converted through the shared
 * mapper. The day, month, year and start and end minute values are then copied field by field.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class HolidayMapper
{
	internal static Holiday Map(Holiday_DTO input, Holiday output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);

		// The calendar is a related object, so it goes through the mapper to get the target side's
		// type instead of being assigned as is.
		output.Calendar = mapper.Map<WorkCalendar>(input.Calendar);
		output.Description = input.Description;
		output.HolidayDay = input.HolidayDay;
		output.HolidayMinutesEnd = input.HolidayMinutesEnd;
		output.HolidayMinutesStart = input.HolidayMinutesStart;
		output.HolidayMonth = input.HolidayMonth;
		output.HolidayYear = input.HolidayYear;

		return output;
	}

	internal static Holiday_DTO Map(Holiday input, Holiday_DTO output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);

		output.Calendar = mapper.Map<WorkCalendar_DTO>(input.Calendar);
		output.Description = input.Description;
		output.HolidayDay = input.HolidayDay;
		output.HolidayMinutesEnd = input.HolidayMinutesEnd;
		output.HolidayMinutesStart = input.HolidayMinutesStart;
		output.HolidayMonth = input.HolidayMonth;
		output.HolidayYear = input.HolidayYear;

		return output;
	}
}
