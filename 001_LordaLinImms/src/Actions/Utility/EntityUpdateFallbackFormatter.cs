/*
 * Turns an update's rejected Activity data, or its Material and Miscellaneous usage, into plain
 * text and writes that text to the update's Description. The usage method also clears the usage
 * lists, so the update no longer carries those records. The activity method reads the stored
 * Activity from the database when one matches, and falls back to the DTO's values for anything the
 * stored entity cannot supply. Both methods replace Description rather than append to it, so
 * whichever runs last decides the final text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Actions.Utility
{
    /// <summary>
    /// Utility for converting Activity or Resource usage data into plain text
    /// for placement in the Description field.
    /// </summary>
    public static class EntityUpdateFallbackFormatter
    {
        // Moves Resource Usage data to the Description field.
        public static void MoveResourceUsageToDescription(ImmsEntityUpdate_DTO update, string reason)
        {
            // A null update leaves nothing to change, so the method returns without building text.
            if (update == null)
                return;

            var builder = new StringBuilder();
            builder.AppendLine("Material Usage / Miscellaneous Usage rejected by the server");
            builder.AppendLine();
            AppendReason(builder, reason);
            builder.AppendLine();

            // Pull Resource Usage Records
            AppendMaterialUsage(builder, update.MaterialUsages);
            AppendMiscUsage(builder, update.MiscellaneousUsages);

            // Place Contents of Resource Usage into Description Field
            // Clear both lists, removing all Resource Usage from the update
            update.Description = builder.ToString();
            // The lists are set to null rather than emptied, and only after the text has been
            // built from them.
            update.MaterialUsages = null;
            update.MiscellaneousUsages = null;
        }

        // Moves the Activity data to the Description field.
        public static async Task MoveActivityToDescription(
            DataContext dc,
            ImmsEntityUpdate_DTO update,
            Activity_DTO activityDto,
            string reason,
            CancellationToken ct)
        {
            // If either argument is null, the update's Description is left as it was.
            if (update == null || activityDto == null)
                return;

            // Look up the current entity for fuller information when available.
            Data.Entities.Activity entity = null;
            // A blank or whitespace Uuid skips the query; entity stays null and every line is
            // built from the DTO.
            if (!string.IsNullOrWhiteSpace(activityDto.Uuid))
            {
                // The includes load the navigations read below (assignee name, category name,
                // labor category name). AsNoTracking keeps the read-only entity out of the
                // context. If no row matches, entity stays null.
                entity = await dc.Set<Data.Entities.Activity>()
                    .Include(a => a.Assignee)
                    .Include(a => a.Category)
                    .Include(a => a.BillableLabor)
                       .ThenInclude(bl => bl.Category)
                    .AsNoTracking()
                    .FirstOrDefaultAsync(a => a.Uuid == activityDto.Uuid, ct);
            }

            var builder = new StringBuilder();
            builder.AppendLine("Activity rejected by the server");
            builder.AppendLine();
            AppendReason(builder, reason);
            builder.AppendLine();
            // Mini duplicate of Activity view
            builder.AppendLine($"Assignee: {GetAssignee(entity, activityDto)}");
            builder.AppendLine($"Category: {GetCategory(entity, activityDto)}");
            // Each line prefers the stored entity's value and falls back to the DTO when that
            // yields null; a missing value prints as empty text.
            builder.AppendLine($"Start Date: {FormatDate(entity?.StartDate ?? activityDto.StartDate)}");
            builder.AppendLine($"Time Spent: {FormatDuration(entity?.Duration ?? activityDto.Duration)}");
            // Invariant culture writes decimals with a period, e.g. 12.5, whatever the machine
            // culture is.
            builder.AppendLine($"Mileage: {(entity?.Mileage ?? activityDto.Mileage)?.ToString(CultureInfo.InvariantCulture) ?? string.Empty}");
            builder.AppendLine($"Description: {entity?.Description ?? activityDto.Description ?? string.Empty}");

            var billableLabor = entity?.BillableLabor;
            var dtoLabor = activityDto.BillableLabor;
            // The cast to object makes this a plain reference check. The activity counts as
            // billable if either the stored entity or the DTO has labor.
            var isBillable = (object)billableLabor != null || dtoLabor != null;
            builder.AppendLine($"Is Billable: {isBillable}");

            if (isBillable)
            {
                // As above, each labor field falls back from the stored labor to the DTO's labor
                // independently.
                builder.AppendLine($"Labor Category: {billableLabor?.Category?.Name ?? dtoLabor?.Category?.Name ?? string.Empty}");
                builder.AppendLine($"Rate Term: {(billableLabor?.Rate ?? dtoLabor?.Rate)?.ToString() ?? string.Empty}");
                builder.AppendLine($"Billable Time Spent: {FormatDuration(billableLabor?.Duration ?? dtoLabor?.Duration)}");
            }

            // Resource Usage (Material & Miscellaneous) is handled by MoveResourceUsageToDescription().
            update.Description = builder.ToString();
        }

        // Utility methods
        private static string GetAssignee(Data.Entities.Activity entity, Activity_DTO dto)
        {
            // The stored entity exposes FullName while the DTO exposes Name, so the text differs
            // depending on which source supplies it.
            return entity?.Assignee?.FullName ?? dto?.Assignee?.Name ?? string.Empty;
        }

        private static string GetCategory(Data.Entities.Activity entity, Activity_DTO dto)
        {
            return entity?.Category?.Name ?? dto?.Category?.Name ?? string.Empty;
        }

        private static void AppendMaterialUsage(StringBuilder sb, ICollection<MaterialUsage_DTO> usages)
        {
            // With no records nothing is appended, but the header and reason lines are still
            // written.
            if (usages == null || usages.Count == 0)
                return;

            foreach (var usage in usages)
            {
                sb.AppendLine("Type: Material");
                sb.AppendLine($"Amount: {FormatDecimal(usage.ResourceAmount)}");
                sb.AppendLine($"Total Cost: {FormatDecimal(usage.Cost?.Amount)}");
                sb.AppendLine($"Description: {usage.Description ?? string.Empty}");
                // A blank line separates one usage block from the next.
                sb.AppendLine();
            }
        }

        private static void AppendMiscUsage(StringBuilder sb, ICollection<MiscellaneousUsage_DTO> usages)
        {
            if (usages == null || usages.Count == 0)
                return;

            foreach (var usage in usages)
            {
                sb.AppendLine("Type: Miscellaneous");
                sb.AppendLine($"Amount: {FormatDecimal(usage.ResourceAmount)}");
                sb.AppendLine($"Unit of Measurement: {usage.Uom?.ToString() ?? string.Empty}");
                sb.AppendLine($"Total Cost: {FormatDecimal(usage.Cost?.Amount)}");
                sb.AppendLine($"Description: {usage.Description ?? string.Empty}");
                sb.AppendLine();
            }
        }

        private static void AppendReason(StringBuilder sb, string reason)
        {
            // A null, empty or whitespace reason prints as "Reason: Unavailable".
            var text = string.IsNullOrWhiteSpace(reason) ? "Unavailable" : reason;
            sb.AppendLine($"Reason: {text}");
        }

        private static string FormatDecimal(decimal? value)
        {
            if (!value.HasValue)
                return string.Empty;

            return value.Value.ToString(CultureInfo.InvariantCulture);
        }

        private static string FormatDate(DateTime? date)
        {
            if (!date.HasValue)
                return string.Empty;

            // The "u" pattern writes the value as-is with a trailing Z; it does not convert the
            // time to UTC.
            return date.Value.ToString("u", CultureInfo.InvariantCulture);
        }

        private static string FormatDuration(int? minutes)
        {
            if (!minutes.HasValue)
                return string.Empty;

            // Hours come from TotalHours, so they can exceed 24: 135 minutes gives "2h 15m" and
            // 1500 gives "25h 0m".
            var ts = TimeSpan.FromMinutes(minutes.Value);
            return $"{(int)ts.TotalHours}h {ts.Minutes}m";
        }

    }
}
