/*
 * Holiday entity: a holiday with year, month, day, start and end minutes and a description,
 * optionally tied to a WorkCalendar through CalendarId, with value equality over those fields.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

public class Holiday : DataEntity, IEquatable<Holiday>
{
    public long? CalendarId { get; set; }

    public string? Description { get; set; }

    public int HolidayDay { get; set; }

    public int HolidayMinutesEnd { get; set; }

    public int HolidayMinutesStart { get; set; }

    public int HolidayMonth { get; set; }

    public int HolidayYear { get; set; }

    [ForeignKey(nameof(CalendarId)), InverseProperty(nameof(WorkCalendar.Holidays))]
    public WorkCalendar? Calendar { get; set; }

    /// <summary>
    /// The result is true only when DataEntity's equality holds and all seven scalar fields match.
    /// The Calendar navigation is not compared.
    /// </summary>
    public bool Equals(Holiday? other)
    {
        return base.Equals(other)
            && CalendarId == other?.CalendarId
            && Description == other?.Description
            && HolidayDay == other?.HolidayDay
            && HolidayMinutesEnd == other?.HolidayMinutesEnd
            && HolidayMinutesStart == other?.HolidayMinutesStart
            && HolidayMonth == other?.HolidayMonth
            && HolidayYear == other?.HolidayYear;
    }
}
