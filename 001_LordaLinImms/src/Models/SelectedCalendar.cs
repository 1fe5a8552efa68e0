/*
 * Immutable choice of calendar view, Day, Week or Month, with an optional date; Save and Get keep
 * only the view type in the user session store.
 */
using System;


namespace LordaLin.Imms.Models;

public readonly struct SelectedCalendar {

  public enum CalendarType {

    Day,
    Week,
    Month
  }

  private const string TypeKey = "SelectedCalendarType";
  private const string DateKey = "SelectedCalendarDate";

  public CalendarType Type { get; }
  public DateTime? Date { get; }

  /// <summary>
  /// Yields Day with no date, since Day is the enum's zero value and Date defaults to null.
  /// </summary>
  public static SelectedCalendar DayCalendar => new();

  private SelectedCalendar(CalendarType type = CalendarType.Day, DateTime? date = null) {
    Type = type;
    Date = date;
  }

  public SelectedCalendar CloneWithType(CalendarType type) => new(type, Date);

  public SelectedCalendar CloneWithDate(DateTime? date) => new(Type, date);

  public override int GetHashCode() => HashCode.Combine(Type, Date);

  public void Save(IHasUserSession hasUserSession) {
    ArgumentNullException.ThrowIfNull(hasUserSession, nameof(hasUserSession));

    hasUserSession.UserSession.Store.Set(TypeKey, Type);
    // The date key is removed rather than written, so a saved selection never carries its date.
    hasUserSession.UserSession.Store.Remove(DateKey);
  }

  public static SelectedCalendar Get(IHasUserSession hasUserSession) {
    ArgumentNullException.ThrowIfNull(hasUserSession, nameof(hasUserSession));

    CalendarType calendarType = hasUserSession.UserSession.Store.Get(TypeKey, CalendarType.Day);

    // Get also clears any stored date and returns the type alone, which is Day when nothing was
    // saved.
    hasUserSession.UserSession.Store.Remove(DateKey);
    return new SelectedCalendar(calendarType);
  }

}
