/*
 * Holds the calendar's entries sorted by kind, together with the current user.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

/// <summary>The calendar's entries by kind, for the current user.</summary>
public sealed class CalendarModel
{
    /// <summary>
    /// Each list defaults to empty, so a kind that was never set needs no null check.
    /// </summary>
    public IReadOnlyList<CalendarEvent> Activities { get; init; } = [];
    public IReadOnlyList<CalendarEvent> WorkTickets { get; init; } = [];
    public IReadOnlyList<CalendarEvent> Cases { get; init; } = [];
    public IReadOnlyList<CalendarEvent> UnavailableBlocks { get; init; } = [];
    public User? CurrentUser { get; init; }
}
