/*
 * Records one dated entry in a WorkCalendar as year, month and day plus start and end minute
 * values, and maps itself for Entity Framework. Configure runs the shared Configure<Holiday> setup
 * first, then adds the calendar link and a per-date unique index.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class Holiday : EntityWithId, IDescribed, IEntityTypeConfiguration<Holiday>
{
	private WorkCalendar calendar = null!;
	private string description = null!;
	private int holidayDay;
	private int holidayMinutesEnd;
	private int holidayMinutesStart;
	private int holidayMonth;
	private int holidayYear;

	public long? CalendarId { get; set; }

	public WorkCalendar Calendar { get => calendar; set => SetProperty(ref calendar, value); }

	public string Description { get => description; set => SetProperty(ref description, value); }

	public int HolidayDay { get => holidayDay; set => SetProperty(ref holidayDay, value); }

	public int HolidayMinutesEnd { get => holidayMinutesEnd; set => SetProperty(ref holidayMinutesEnd, value); }

	public int HolidayMinutesStart { get => holidayMinutesStart; set => SetProperty(ref holidayMinutesStart, value); }

	public int HolidayMonth { get => holidayMonth; set => SetProperty(ref holidayMonth, value); }

	public int HolidayYear { get => holidayYear; set => SetProperty(ref holidayYear, value); }

	public void Configure(EntityTypeBuilder<Holiday> entity)
	{
		Configure<Holiday>(entity);
		// CalendarId is the foreign key to the calendar's Holidays; deleting a calendar deletes
		// its holidays.
		entity.HasOne(p => p.Calendar)
			.WithMany(p => p.Holidays)
			.HasForeignKey(p => p.CalendarId)
			.OnDelete(DeleteBehavior.Cascade);
		// Allows one entry per calendar and date, so two time ranges on one day conflict.
		entity.HasIndex(p => new { p.CalendarId, p.HolidayYear, p.HolidayMonth, p.HolidayDay }).IsUnique();
	}
}
