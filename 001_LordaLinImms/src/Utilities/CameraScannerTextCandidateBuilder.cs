/*
 * Turns one recognized text line into scanner candidates: one text item per usable word, plus a
 * row candidate for the whole line when it can be picked as a unit. Items are filtered twice,
 * first for quality and then for holding a letter or digit. The row check and the row text use the
 * first, wider set.
 */
namespace LordaLin.Imms.Utilities;

public sealed record CameraScannerTextItem(string Value, CameraScannerRect Bounds, double Confidence);

public static class CameraScannerTextCandidateBuilder
{
    public static IReadOnlyList<CameraScannerCandidate> Build(
        string lineId,
        IReadOnlyList<CameraScannerTextItem> items,
        CameraScannerRect rowTargetBounds,
        double previewAspectRatio = 1)
    {
        if (string.IsNullOrWhiteSpace(lineId) || items is null)
            return [];

        var accepted = items
            .Where(item => item is not null &&
                !string.IsNullOrWhiteSpace(item.Value) &&
                item.Bounds.Area > 0 &&
                item.Confidence >= 0.5)
            .ToArray();
        if (accepted.Length == 0)
            return [];

        var objects = accepted
            .Where(item => item.Value.Any(char.IsLetterOrDigit))
            .ToArray();
        if (objects.Length == 0)
            return [];

        var isSelectableRow = objects.Length > 1 &&
            rowTargetBounds.Area > 0 &&
            CanSelectRow(accepted, previewAspectRatio);
        var candidates = objects
            .Select((item, index) => new CameraScannerCandidate(
                $"{lineId}:item:{index}",
                item.Value.Trim(),
                CameraScannerTargetKind.TextItem,
                item.Bounds,
                item.Confidence,
                lineId,
                isSelectableRow,
                default(CameraScannerRect)))
            .ToList();

        if (isSelectableRow)
        {
            candidates.Add(new CameraScannerCandidate(
                lineId + ":row",
                string.Join(" ", accepted.Select(item => item.Value.Trim())),
                CameraScannerTargetKind.TextRow,
                rowTargetBounds,
                accepted.Min(item => item.Confidence),
                lineId,
                false,
                default(CameraScannerRect)));
        }

        return candidates;
    }

    public static bool CanSelectRow(
        IReadOnlyList<CameraScannerTextItem>? items,
        double previewAspectRatio = 1) =>
        items is { Count: > 1 } && IsHorizontalLayout(items, previewAspectRatio);

    private static bool IsHorizontalLayout(
        IReadOnlyList<CameraScannerTextItem> items,
        double previewAspectRatio)
    {
        var minX = items.Min(item => item.Bounds.X);
        var maxX = items.Max(item => item.Bounds.X + item.Bounds.Width);
        var minY = items.Min(item => item.Bounds.Y);
        var maxY = items.Max(item => item.Bounds.Y + item.Bounds.Height);
        var width = previewAspectRatio > 0 ? previewAspectRatio : 1;

        // The horizontal span is scaled by the aspect ratio before it is compared with the
        // vertical span. Items spanning x 0.1 to 0.6 and y 0.4 to 0.5 give 0.5 > 0.1 at ratio 1,
        // so the line counts as horizontal.
        return (maxX - minX) * width > maxY - minY;
    }
}
