using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Represents a work day/time calendar in which maintenance can be carried out. There are several attributes that define
/// how the calendar is structured. This is designed to specify all required working hours for a particular
/// contract. These same attributes have a consistent meaning across our software applications (including both web and mobile).
/// </summary>
public class WorkCalendar : EntityWithId, IEntityTypeConfiguration<WorkCalendar>
{
  /// <summary>
  /// The short field names are used only as backing stores for SetProperty; the public property
  /// names are the ones the model and queries use.
  /// </summary>
  private ICollection<Contract> con;
  private ICollection<Holiday> hols;
  /// <summary>
  /// The time zone is kept as an identifier string, and the calendar does not check here that it is
  /// valid.
  /// </summary>
  private string tz;
  private string wknd;
  /// <summary>
  /// pm holds the end of the working day and am holds the start, both as minutes after midnight, so
  /// 8:00 to 17:30 is stored as am 480 and pm 1050.
  /// </summary>
  private int pm;
  private int am;


  /// <summary>
  /// Gets a list of the contract(s) making use of the calendar.
  /// </summary>
  [InverseProperty("Calendar")]
  [BackingField(nameof(con))]
  public ICollection<Contract> Contracts
  {
    get => con;
    set => SetProperty(ref con, value);
  }


  /// <summary>
  /// Gets a list of the holiday exceptions to the calendar.
  /// </summary>
  [InverseProperty("Calendar")]
  [BackingField(nameof(hols))]
  public ICollection<Holiday> Holidays
  {
    get => hols;
    set => SetProperty(ref hols, value);
  }


  /// <summary>
  /// Gets or sets the string representing the timezone for dates and times scheduled within the calendar.
  /// </summary>
  [BackingField(nameof(tz))]
  public string TimeZoneId
  {
    get => tz;
    set => SetProperty(ref tz, value);
  }


  /// <summary>
  /// Gets or sets one or more characters used to represent the weekend days in the calendar.
  /// </summary>
  [BackingField(nameof(wknd))]
  public string Weekend
  {
    get => wknd;
    set => SetProperty(ref wknd, value);
  }


  /// <summary>
  /// Gets or sets the time (in minutes after midnight) that a regular day's work ends for this calendar.
  /// </summary>
  [BackingField(nameof(pm))]
  public int WorkMinutesEnd
  {
    get => pm;
    set => SetProperty(ref pm, value);
  }


  /// <summary>
  /// Gets or sets the time (in minutes after midnight) that a regular day's work begins for this calendar.
  /// </summary>
  [BackingField(nameof(am))]
  public int WorkMinutesStart
  {
    get => am;
    set => SetProperty(ref am, value);
  }


  /// <summary>
  /// Configures a model entity of the given type.
  /// </summary>
  public void Configure(EntityTypeBuilder<WorkCalendar> entity) => Configure<WorkCalendar>(entity);
}
