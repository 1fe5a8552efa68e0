/*
 * Picks the expected torque from a task's entries and decides whether a manually entered expected
 * torque may replace it. Select yields Absent when there are no entries, Selected for the first
 * entry whose value and unit both parse, and Blocked when entries exist but none parse. The
 * manual-torque checks build on that result: manual entry is open when the task has no entries,
 * while existing entries require a matching prefix and editability.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public sealed record SnapOnExpectedTorqueSelection(
    SnapOnExpectedTorqueSelectionKind Kind,
    ExpectedTorqueEntry Entry,
    decimal Value,
    SnapOnTorqueUnit Unit);

public static class SnapOnExpectedTorqueSelector
{
    public static bool AppliesManualExpectedTorque(
        TorqueManagementTaskDetailsModel details,
        SnapOnManualExpectedTorque manualExpectedTorque)
    {
        // Both conditions must hold: the manual value suits the task's entries, and the task lets
        // the value be changed.
        return AppliesManualExpectedTorqueAtCompletion(details, manualExpectedTorque)
            && CanApplyManualExpectedTorque(details);
    }

    public static bool AppliesManualExpectedTorqueAtCompletion(
        TorqueManagementTaskDetailsModel details,
        SnapOnManualExpectedTorque manualExpectedTorque)
    {
        if (manualExpectedTorque is null)
        {
            return false;
        }

        // Blocked counts the same as Selected here, so having entries at all is what demands a
        // matching prefix. A blank manual prefix never matches, and the match ignores case.
        if (Select(details?.ExpectedTorqueEntries).Kind != SnapOnExpectedTorqueSelectionKind.Absent)
        {
            return !string.IsNullOrWhiteSpace(manualExpectedTorque.ExpectedPrefix)
                && string.Equals(
                    manualExpectedTorque.ExpectedPrefix,
                    details?.ExpectedTorqueEntryPrefix,
                    StringComparison.OrdinalIgnoreCase);
        }

        // With no entries on the task, any non-null manual value applies.
        return true;
    }

    public static bool CanApplyManualExpectedTorque(
        TorqueManagementTaskDetailsModel details)
    {
        // A null details object is neither editable nor holding entries, so it yields true through
        // the Absent branch.
        return details?.IsExpectedTorqueEditable == true
            || Select(details?.ExpectedTorqueEntries).Kind == SnapOnExpectedTorqueSelectionKind.Absent;
    }

    public static SnapOnExpectedTorqueSelection Select(IReadOnlyList<ExpectedTorqueEntry> entries)
    {
        if (entries == null || entries.Count == 0)
        {
            return new SnapOnExpectedTorqueSelection(
                SnapOnExpectedTorqueSelectionKind.Absent,
                null,
                0,
                SnapOnTorqueUnit.FootPound);
        }

        foreach (var entry in entries)
        {
            if (entry == null)
            {
                continue;
            }

            // The invariant culture is tried first, then the current culture. NumberStyles.Float
            // has no thousands separator, so "12,5" fails the invariant parse and then reads as
            // 12.5 under a comma-decimal culture, while "12.5" succeeds at once.
            if (!decimal.TryParse(
                entry.RawValue?.Trim(),
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out var value)
                && !decimal.TryParse(
                    entry.RawValue?.Trim(),
                    NumberStyles.Float,
                    CultureInfo.CurrentCulture,
                    out value))
            {
                continue;
            }

            // An entry whose number parses but whose unit does not is skipped just like an
            // unparseable number.
            if (!SnapOnTorqueUnitParser.TryParse(entry.RawUnit, out var unit))
            {
                continue;
            }

            // Entry order decides the result: the first usable entry wins, even if later entries
            // also parse.
            return new SnapOnExpectedTorqueSelection(
                SnapOnExpectedTorqueSelectionKind.Selected,
                entry,
                value,
                unit);
        }

        // Entries exist but none is usable. The zero value and FootPound unit are the same
        // placeholders Absent returns, so callers must check Kind before using them.
        return new SnapOnExpectedTorqueSelection(
            SnapOnExpectedTorqueSelectionKind.Blocked,
            null,
            0,
            SnapOnTorqueUnit.FootPound);
    }
}
