namespace LordaLin.Imms.Models;

/// <summary>One entry shown on the calendar: an activity, case, work ticket or unavailable block.</summary>
public sealed class CalendarEvent
{
    public long EntityId { get; set; }
    public long? EntitySyncId { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public int ArgbColor { get; set; }
}
