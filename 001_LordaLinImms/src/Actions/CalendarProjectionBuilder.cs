/*
 * Turns activities, work tickets, cases and unavailable schedule blocks into CalendarEvent
 * records, and resolves which assignee ids a calendar filter selects. Most entities map to one
 * event. A case yields one event per merged time range: its due date becomes a 30-minute slot,
 * each scheduled work ticket adds its own range, and overlapping ranges are combined after sorting
 * by start. Missing start or end dates fall back to the current time, and no state is kept between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

internal static class CalendarProjectionBuilder {
    /// <summary>
    /// All is expressed as an empty set and My as just the current user's id. Selected returns the
    /// model's own collection rather than a copy, so changes to the result reach the filter. An
    /// undefined enum value throws.
    /// </summary>
    public static ICollection<long> GetAssigneeIds(CalendarFiltersModel calendarFiltersModel, User user) {
        return calendarFiltersModel.Type switch {
            CalendarFiltersModel.AssigneeType.All => new HashSet<long>(),
            CalendarFiltersModel.AssigneeType.My => new HashSet<long>() { user.Id },
            CalendarFiltersModel.AssigneeType.Selected => calendarFiltersModel.SelectedAssigneeIds,
            _ => throw new InvalidEnumArgumentException(nameof (Type))
        };
    }

    public static CalendarEvent CreateActivityEvent(Activity activity) {
        CalendarEvent calendarEvent = new CalendarEvent();
        calendarEvent.EntityId = activity.Id;
        calendarEvent.EntitySyncId = activity.SyncId;
        calendarEvent.Name = activity.Category?.Name;
        calendarEvent.Description = activity.Description;
        // A missing date falls back to DateTime.Now, so an undated activity shows as a zero-length
        // event at the moment it is built.
        calendarEvent.Start = activity.StartDate ?? DateTime.Now;
        calendarEvent.End = activity.EndDate ?? DateTime.Now;
        calendarEvent.ArgbColor = AppConstants.CalendarActivityColor.ToArgbColor();
        return calendarEvent;
    }

    public static CalendarEvent CreateWorkTicketEvent(WT workTicket, bool hasWorkTicketWorkflowPermission) {
        CalendarEvent calendarEvent = new CalendarEvent();
        calendarEvent.EntityId = workTicket.Id;
        calendarEvent.EntitySyncId = workTicket.SyncId;
        calendarEvent.Name = workTicket.Number;
        calendarEvent.Description = workTicket.Name;
        calendarEvent.Start = workTicket.Scheduled ?? DateTime.Now;
        calendarEvent.End = workTicket.CalendarEndDate();
        int? stateColor;
        // The workflow state color is used only with permission and a state present; otherwise the
        // priority color applies.
        if (!hasWorkTicketWorkflowPermission) {
            stateColor = new int?();
        } else
            stateColor = workTicket.State?.Color.ToArgbColor();
        calendarEvent.ArgbColor = stateColor ?? workTicket.PriorityColor.ToArgbColor();
        return calendarEvent;
    }

    public static IReadOnlyList<CalendarEvent> CreateCaseEvents(SR @case) {
        // Every event shares the case's id, number and priority color, differing only in its
        // range. A case with no due date and no scheduled work tickets gives an empty list.
        return GetCaseDates(@case).Select<Tuple<DateTime, DateTime>, CalendarEvent>(dates => new CalendarEvent() {
            EntityId = @case.Id,
            EntitySyncId = @case.SyncId,
            Name = @case.Number,
            Description = @case.Name,
            Start = dates.Item1,
            End = dates.Item2,
            ArgbColor = @case.PriorityColor.ToArgbColor()
        }).ToList<CalendarEvent>();
    }

    public static CalendarEvent CreateUnavailableBlockEvent(UnavailableScheduleBlock unavailableBlock) {
        CalendarEvent calendarEvent = new CalendarEvent();
        calendarEvent.EntityId = unavailableBlock.Id;
        calendarEvent.EntitySyncId = unavailableBlock.SyncId;
        calendarEvent.Name = unavailableBlock.Category?.Name ?? AppResources.Unavailable;
        calendarEvent.Description = unavailableBlock.Description;
        calendarEvent.Start = unavailableBlock.StartDateTime ?? DateTime.Now;
        calendarEvent.End = unavailableBlock.EndDateTime ?? DateTime.Now;
        calendarEvent.ArgbColor = AppConstants.CalendarUnavailableBlockColor.ToArgbColor();
        return calendarEvent;
    }

    private static List<Tuple<DateTime, DateTime>> GetCaseDates(SR @case) {
        List<Tuple<DateTime, DateTime>> source = new List<Tuple<DateTime, DateTime>>();
        if (@case.DueDate.HasValue) {
            DateTime date = GetCaseCalendarDueDate(@case.DueDate.Value);
            // The due slot ends at the adjusted due time: a 14:00 due date gives 13:30–14:00.
            source.Add(new Tuple<DateTime, DateTime>(date.AddMinutes(-30.0), date));
        }
        foreach (WT workTicket in @case.WorkTickets) {
            if (workTicket.Scheduled.HasValue)
                source.Add(new Tuple<DateTime, DateTime>(workTicket.Scheduled.Value, workTicket.CalendarEndDate()));
        }
        return CombineOverlappingDates(source);
    }

    /// <summary>
    /// A due time before 00:30 is pushed forward by 30 minutes, so the slot cannot start on the
    /// previous day. For example, 00:10 becomes 00:40, giving a slot of 00:10–00:40.
    /// </summary>
    private static DateTime GetCaseCalendarDueDate(DateTime dueDate) {
        TimeSpan time = dueDate.TimeOfDay;
        if (time < TimeSpan.FromMinutes(30.0))
            time += TimeSpan.FromMinutes(30.0);
        return dueDate.Date.Add(time);
    }

    private static List<Tuple<DateTime, DateTime>> CombineOverlappingDates(List<Tuple<DateTime, DateTime>> dates) {
        // Returning early keeps First() below from throwing on an empty list.
        if (dates.Count == 0)
            return new List<Tuple<DateTime, DateTime>>();
        // Sorting by start means each range only needs comparing with the last merged one.
        List<Tuple<DateTime, DateTime>> sortedDates = dates.OrderBy<Tuple<DateTime, DateTime>, DateTime>(it => it.Item1).ToList<Tuple<DateTime, DateTime>>();
        List<Tuple<DateTime, DateTime>> mergedDates = new List<Tuple<DateTime, DateTime>>() {
            sortedDates.First<Tuple<DateTime, DateTime>>()
        };
        for (int index = 1; index < sortedDates.Count; ++index) {
            Tuple<DateTime, DateTime> current = sortedDates[index];
            Tuple<DateTime, DateTime> lastMerged = mergedDates.Last<Tuple<DateTime, DateTime>>();
            // Ranges that only touch (start equals the last end) are merged too. For example,
            // 9:00–10:00 then 9:30–9:45 stays 9:00–10:00, and a following 10:00–11:00 extends it
            // to 9:00–11:00.
            if (current.Item1 <= lastMerged.Item2)
                mergedDates[mergedDates.Count - 1] = new Tuple<DateTime, DateTime>(lastMerged.Item1, current.Item2 > lastMerged.Item2 ? current.Item2 : lastMerged.Item2);
            else
                mergedDates.Add(current);
        }
        return mergedDates;
    }
}
