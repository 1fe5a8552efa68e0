/*
 * Maps a work calendar in both directions. EntityWithIdMapper fills the base fields, and contracts
 * and holidays are mapped item by item into the target side's collection type. Time zone, weekend
 * and the working-minute bounds are copied unchanged.
 */
namespace LordaLin.Imms.Data.Mappers;

using System.Linq;

internal static class WorkCalendarMapper
{
  internal static LordaLin.Imms.Data.Entities.WorkCalendar Map(
    LordaLin.Imms.Client.WorkCalendar_DTO input,
    LordaLin.Imms.Data.Entities.WorkCalendar output, 
    IMapper mapper)
  {
    EntityWithIdMapper.Map(input, output, mapper);
    // A null Contracts or Holidays list on the DTO gives null on the entity, not an empty set.
    output.Contracts = input.Contracts?.Map<LordaLin.Imms.Data.Entities.Contract>(mapper).ToObservableHashSet();
    output.Holidays = input.Holidays?.Map<LordaLin.Imms.Data.Entities.Holiday>(mapper).ToObservableHashSet();
    output.TimeZoneId = input.TimeZoneId;
    output.Weekend = input.Weekend;
    output.WorkMinutesEnd = input.WorkMinutesEnd;
    output.WorkMinutesStart = input.WorkMinutesStart;
    return output;
  }

  internal static LordaLin.Imms.Client.WorkCalendar_DTO Map(
    LordaLin.Imms.Data.Entities.WorkCalendar input,
    LordaLin.Imms.Client.WorkCalendar_DTO output, 
    IMapper mapper)
  {
    EntityWithIdMapper.Map(input, output, mapper);
    // Toward the client, both collections become arrays, and a null source list stays null.
    output.Contracts = input.Contracts?.Map<LordaLin.Imms.Client.Contract_DTO>(mapper).ToArray();
    output.Holidays = input.Holidays?.Map<LordaLin.Imms.Client.Holiday_DTO>(mapper).ToArray();
    output.TimeZoneId = input.TimeZoneId;
    output.Weekend = input.Weekend;
    output.WorkMinutesEnd = input.WorkMinutesEnd;
    output.WorkMinutesStart = input.WorkMinutesStart;
    return output;
  }
} // class
