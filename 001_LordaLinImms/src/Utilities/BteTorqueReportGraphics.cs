/*
 * Renders torque report graphics as PNG byte arrays: a coloured result card and a horizontal
 * percent-of-target chart. Both public methods pass a drawing callback to Draw, which creates a
 * raster surface scaled by PixelsPerPoint so that layout is written in points, then encodes the
 * result. DrawChart draws a two-line notice instead when there is no recorded percent. Otherwise
 * it maps percentages to x through a clamped linear scale, shortens the scale and breaks the axis
 * when the recorded value is outside the axis limits, and puts the leader label on whichever side
 * fits. Fonts and paints are created and disposed within each call.
 */
using SkiaSharp;

namespace LordaLin.Imms.Utilities;

public static class BteTorqueReportGraphics
{
    /// <summary>
    /// Sizes are in points; Draw multiplies by 4 and rounds up, so the card is 490 x 240 pixels and
    /// the chart is 1494 x 540 (134.8 x 4 = 539.2 rounds up to 540).
    /// </summary>
    public const float ResultBoxWidth = 122.4f;
    public const float ResultBoxHeight = 60f;
    public const float ChartWidth = 373.5f;
    public const float ChartHeight = 134.8f;
    public const float PixelsPerPoint = 4f;
    private const string FontFamily = "Arial";
    private const float ResultLabelSize = 8f;
    private const float ResultValueSize = 13f;
    /// <summary>
    /// Space taken from one end of the scale so an off-scale marker can sit at the original edge.
    /// </summary>
    private const float OffScaleWidth = 34f;
    private const float ScaleLeft = 18f;
    private const float ScaleRight = 355.5f;
    private const float ScaleTop = 18f;
    private const float TargetLineTop = 20f;
    private const float TargetLineBottom = 72f;
    private const float TickBottom = 103.8f;
    private const float AxisTitleBaseline = 122.8f;
    /// <summary>
    /// Half-widths around the 100% target: the tool band spans 98.5–101.5 and the reference band
    /// spans 97–103, matching the inner BaseTicks.
    /// </summary>
    private const decimal ToolBandPercent = 1.5m;
    private const decimal ReferenceBandPercent = 3m;

    private static readonly string[] UnavailableMessage =
    [
        "Torque visualization unavailable.",
        "Insufficient data to calculate a comparison against target.",
    ];

    /// <summary>
    /// Only ticks within the chart's axis limits are drawn, and the limits themselves are always
    /// added as ticks.
    /// </summary>
    private static readonly decimal[] BaseTicks = [94m, 97m, 98.5m, 100m, 101.5m, 103m, 106m];

    /// <summary>
    /// Draws the "RESULT" label above the result text, which is wrapped to at most two lines, and
    /// centres the whole block vertically on the card.
    /// </summary>
    public static byte[] DrawResult(BteTorqueReportResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        return Draw(ResultBoxWidth, ResultBoxHeight, canvas =>
        {
            canvas.Clear(SKColor.Parse(result.BackgroundColor));
            using var typeface = SKTypeface.FromFamilyName(FontFamily, SKFontStyle.Bold);
            using var labelFont = new SKFont(typeface, ResultLabelSize);
            using var valueFont = new SKFont(typeface, ResultValueSize);
            using var labelPaint = new SKPaint { IsAntialias = true, Color = SKColor.Parse(result.LabelColor) };
            using var valuePaint = new SKPaint { IsAntialias = true, Color = SKColor.Parse(result.TextColor) };
            // Leaves 4 points of padding on each side, giving a wrap width of 114.4.
            var displayLines = WrapToTwoLines(result.Text, valueFont, ResultBoxWidth - 8f);
            var lineHeight = ResultValueSize + 1.95f;
            // For two lines this is 8 + 4 + 2 x 14.95 = 41.9, so contentTop = (60 - 41.9) / 2 =
            // 9.05.
            var contentHeight = ResultLabelSize + 4f + lineHeight * displayLines.Count;
            var contentTop = (ResultBoxHeight - contentHeight) / 2f;
            var cardCentre = ResultBoxWidth / 2f;
            canvas.DrawText("RESULT", cardCentre, contentTop + ResultLabelSize, SKTextAlign.Center, labelFont, labelPaint);
            for (var index = 0; index < displayLines.Count; index++)
            {
                canvas.DrawText(
                    displayLines[index],
                    cardCentre,
                    contentTop + ResultLabelSize + 4f + lineHeight * (index + 1) - (lineHeight - ResultValueSize),
                    SKTextAlign.Center,
                    valueFont,
                    valuePaint);
            }
        });
    }

    public static byte[] DrawChart(BteTorqueReportChart chart)
    {
        ArgumentNullException.ThrowIfNull(chart);
        // With no recorded value there is nothing to compare against the target, so only the
        // notice image is produced.
        if (!chart.RecordedPercent.HasValue)
        {
            return DrawUnavailableChart();
        }

        return Draw(ChartWidth, ChartHeight, canvas =>
        {
            canvas.Clear(SKColors.White);
            const decimal target = 100m;
            const decimal bandPercent = ReferenceBandPercent;
            const decimal toolBandPercent = ToolBandPercent;
            const float axisBottom = 100.8f;
            const float bandTop = 38f;
            const float bandHeight = 28f;
            const float axisY = 52f;
            const float percentLabelBaseline = 111.8f;
            const float markerY = 52f;
            const float leaderGap = 26f;
            const float leaderTextLeft = 2f;
            const float leaderTextRight = 371.5f;
            const float leaderStart = 52f;
            const float leaderEnd = 30f;
            const float recordedLeaderBaseline = 20f;
            const float torqueLeaderBaseline = 28f;

            var recordedAbove = chart.RecordedPercent > chart.AxisMaxPercent;
            var recordedBelow = chart.RecordedPercent < chart.AxisMinPercent;
            // The 34-point reserve is taken only from the side the value overflows. For a value
            // above the range, the right end moves from 355.5 to 321.5.
            var scaleLeft = recordedBelow
                ? ScaleLeft + OffScaleWidth
                : ScaleLeft;
            var scaleRight = recordedAbove
                ? ScaleRight - OffScaleWidth
                : ScaleRight;
            // The axis break sits 17 points past the shortened scale end, halfway between that end
            // and the off-scale marker at the original edge.
            var breakX = recordedAbove
                ? scaleRight + 17f
                : recordedBelow
                    ? scaleLeft - 17f
                    : (float?)null;
            // AxisMaxPercent must exceed AxisMinPercent; a zero span makes the decimal division
            // throw.
            var span = chart.AxisMaxPercent - chart.AxisMinPercent;
            // Values outside the limits are clamped to the scale ends. With limits 94–106 and a
            // 18–355.5 scale, 100 maps to 18 + 0.5 x 337.5 = 186.75.
            float XPosition(decimal percent) => scaleLeft +
                (float)((Math.Clamp(percent, chart.AxisMinPercent, chart.AxisMaxPercent) - chart.AxisMinPercent) / span) *
                (scaleRight - scaleLeft);

            using var lightTypeface = SKTypeface.FromFamilyName(FontFamily, SKFontStyle.Normal);
            using var boldTypeface = SKTypeface.FromFamilyName(FontFamily, SKFontStyle.Bold);
            using var detailFont = new SKFont(lightTypeface, 6.5f);
            using var smallFont = new SKFont(lightTypeface, 6f);
            using var axisLabelFont = new SKFont(lightTypeface, 7f);
            using var boldFont = new SKFont(boldTypeface, 7f);
            using var gridPaint = Stroke("#CBD5E1", .5f);
            // One point drawn, two points skipped.
            using var gridDash = SKPathEffect.CreateDash([1f, 2f], 0);
            gridPaint.PathEffect = gridDash;
            using var axisPaint = Stroke("#64748B", 1f);
            using var targetPaint = Stroke("#1F6FB2", 1.4f);
            using var targetDash = SKPathEffect.CreateDash([3f, 2f], 0);
            targetPaint.PathEffect = targetDash;
            using var bandPaint = Fill("#DCEAF5");
            using var toolBandPaint = Fill("#A4C6E0");
            using var targetTextPaint = Fill("#1F6FB2");
            using var tickTextPaint = Fill("#475569");
            using var valueTextPaint = Fill("#1F2937");
            using var markerPaint = Fill("#0B4F8A");
            using var leaderTextPaint = Fill("#0B2545");
            using var leaderPaint = Stroke("#0B2545", .8f);

            // Scale tick marks follow the applicable limits.
            var ticks = new SortedSet<decimal>(BaseTicks.Where(it => it >= chart.AxisMinPercent && it <= chart.AxisMaxPercent))
            {
                chart.AxisMinPercent,
                chart.AxisMaxPercent,
            };

            // The off-scale marker uses the unshortened edge, 34 points beyond the shortened scale
            // end.
            var offScaleX = recordedAbove
                ? ScaleRight
                : recordedBelow
                    ? ScaleLeft
                    : (float?)null;

            foreach (var tick in ticks)
            {
                canvas.DrawLine(XPosition(tick), ScaleTop, XPosition(tick), axisBottom, gridPaint);
            }

            if (offScaleX.HasValue)
            {
                var limitBreak = offScaleX.GetValueOrDefault();
                // A grid line is also drawn at the marker's edge, because that edge is not one of
                // the ticks.
                canvas.DrawLine(limitBreak, ScaleTop, limitBreak, axisBottom, gridPaint);
            }

            // The band ends go through XPosition, so the band is cut at the axis limits when those
            // limits lie inside 97–103.
            canvas.DrawRect(SKRect.Create(
                XPosition(target - bandPercent),
                bandTop,
                XPosition(target + bandPercent) - XPosition(target - bandPercent),
                bandHeight), bandPaint);
            if (chart.ToolBand)
            {
                canvas.DrawRect(SKRect.Create(
                    XPosition(target - toolBandPercent),
                    bandTop,
                    XPosition(target + toolBandPercent) - XPosition(target - toolBandPercent),
                    bandHeight), toolBandPaint);
            }

            // A broken axis indicates that the recorded value lies beyond the visible limit.
            DrawBrokenLine(canvas, ScaleLeft, ScaleRight, axisY, breakX, axisPaint);
            canvas.DrawLine(XPosition(target), TargetLineTop, XPosition(target), TargetLineBottom, targetPaint);
            canvas.DrawText("Target", XPosition(target), 9f, SKTextAlign.Center, boldFont, targetTextPaint);
            canvas.DrawText("100%", XPosition(target), 17f, SKTextAlign.Center, boldFont, targetTextPaint);
            if (chart.ToolBand)
            {
                // The caption is centred on the target but clamped so it stays between the outer
                // scale edges.
                DrawCentredWithin(
                    canvas,
                    "Tool-specific accuracy band",
                    XPosition(target),
                    79f,
                    ScaleLeft,
                    ScaleRight,
                    smallFont,
                    tickTextPaint);
            }

            DrawCentredWithin(
                canvas,
                $"General wrench reference band (±{FormatPercent(bandPercent)} of target)",
                XPosition(target),
                90f,
                ScaleLeft,
                ScaleRight,
                smallFont,
                tickTextPaint);

            // The bottom axis is broken at the same point as the middle axis line.
            DrawBrokenLine(canvas, ScaleLeft, ScaleRight, axisBottom, breakX, axisPaint);

            foreach (var tick in ticks)
            {
                canvas.DrawLine(XPosition(tick), axisBottom, XPosition(tick), TickBottom, axisPaint);
                canvas.DrawText(
                    FormatPercent(tick),
                    XPosition(tick),
                    percentLabelBaseline,
                    SKTextAlign.Center,
                    detailFont,
                    valueTextPaint);
            }

            // The off-scale label shows the actual recorded value rounded to one decimal, away
            // from zero. For example, 108.25 becomes "108.3%".
            if (offScaleX.HasValue && chart.RecordedPercent.HasValue)
            {
                var limitBreak = offScaleX.GetValueOrDefault();
                canvas.DrawLine(limitBreak, axisBottom, limitBreak, TickBottom, axisPaint);
                canvas.DrawText(
                    FormatPercent(Math.Round(chart.RecordedPercent.GetValueOrDefault(), 1, MidpointRounding.AwayFromZero)),
                    limitBreak,
                    percentLabelBaseline,
                    SKTextAlign.Center,
                    detailFont,
                    valueTextPaint);
            }

            canvas.DrawText("Recorded Torque (% of Target)", ChartWidth / 2f, AxisTitleBaseline, SKTextAlign.Center, axisLabelFont, valueTextPaint);
            if (!chart.RecordedPercent.HasValue)
            {
                return;
            }

            var recordedPercent = chart.RecordedPercent.GetValueOrDefault();
            // An off-scale value is plotted at the marker edge rather than at its clamped scale
            // position.
            var x = offScaleX ?? XPosition(recordedPercent);
            canvas.DrawCircle(x, markerY, 3.5f, markerPaint);
            // The label is two lines, so the wider of the two decides whether it fits.
            var textWidth = Math.Max(
                boldFont.MeasureText("Recorded"),
                boldFont.MeasureText(chart.RecordedLabel ?? string.Empty));
            var fitsRight = x + leaderGap + textWidth <= leaderTextRight;
            var fitsLeft = x - leaderGap - textWidth >= leaderTextLeft;
            // At or above target, the label goes right unless it fits only on the left. Below
            // target, it goes left whenever it fits there. Example: x = 340 and width 30 gives 396
            // > 371.5 on the right, but 284 >= 2 on the left, so it goes left.
            var placeRight = recordedPercent >= target
                ? fitsRight || !fitsLeft
                : !fitsLeft;
            var textX = placeRight ? x + leaderGap : x - leaderGap;
            var alignment = placeRight ? SKTextAlign.Left : SKTextAlign.Right;
            // The leader runs diagonally from the marker's height up to the text's side of the
            // gap.
            canvas.DrawLine(x, leaderStart, textX, leaderEnd, leaderPaint);
            canvas.DrawText("Recorded", textX, recordedLeaderBaseline, alignment, boldFont, leaderTextPaint);
            canvas.DrawText(chart.RecordedLabel ?? string.Empty, textX, torqueLeaderBaseline, alignment, boldFont, leaderTextPaint);
        });
    }

    private static byte[] DrawUnavailableChart()
    {
        return Draw(ChartWidth, ChartHeight, canvas =>
        {
            canvas.Clear(SKColors.White);
            using var typeface = SKTypeface.FromFamilyName(FontFamily, SKFontStyle.Normal);
            using var font = new SKFont(typeface, 8f);
            using var paint = Fill("#475569");
            // The two 11-point lines are centred vertically: (134.8 - 22) / 2 + 8 gives baselines
            // 64.4 and 75.4.
            var firstBaseline = (ChartHeight - UnavailableMessage.Length * 11f) / 2f + 8f;
            for (var index = 0; index < UnavailableMessage.Length; index++)
            {
                canvas.DrawText(
                    UnavailableMessage[index],
                    ChartWidth / 2f,
                    firstBaseline + index * 11f,
                    SKTextAlign.Center,
                    font,
                    paint);
            }
        });
    }

    /// <summary>
    /// Draws a plain line when breakX is null. Otherwise it leaves a 5-point gap around breakX and
    /// marks each side with a parallel slash 3 points wide and 7 tall.
    /// </summary>
    private static void DrawBrokenLine(SKCanvas canvas, float left, float right, float y, float? breakX, SKPaint paint)
    {
        if (breakX is not { } x)
        {
            canvas.DrawLine(left, y, right, y, paint);
            return;
        }

        const float gap = 2.5f;
        canvas.DrawLine(left, y, x - gap, y, paint);
        canvas.DrawLine(x + gap, y, right, y, paint);
        canvas.DrawLine(x - gap - 1.5f, y + 3.5f, x - gap + 1.5f, y - 3.5f, paint);
        canvas.DrawLine(x + gap - 1.5f, y + 3.5f, x + gap + 1.5f, y - 3.5f, paint);
    }

    private static void DrawCentredWithin(
        SKCanvas canvas,
        string text,
        float x,
        float y,
        float left,
        float right,
        SKFont font,
        SKPaint paint)
    {
        var halfWidth = font.MeasureText(text) / 2f;
        // The clamp keeps the whole text between left and right. Math.Max stops the bounds from
        // crossing when the text is wider than the range, so the text then starts at left.
        var centeredX = Math.Clamp(x, left + halfWidth, Math.Max(left + halfWidth, right - halfWidth));
        canvas.DrawText(text, centeredX, y, SKTextAlign.Center, font, paint);
    }

    /// <summary>
    /// Canvas scaling lets callers draw in points while the PNG is 4 pixels per point.
    /// </summary>
    private static byte[] Draw(float widthPoints, float heightPoints, Action<SKCanvas> draw)
    {
        using var surface = SKSurface.Create(new SKImageInfo(
                (int)Math.Ceiling(widthPoints * PixelsPerPoint),
                (int)Math.Ceiling(heightPoints * PixelsPerPoint)))
            ?? throw new InvalidOperationException("Unable to create the torque report drawing surface.");
        var canvas = surface.Canvas;
        canvas.Scale(PixelsPerPoint);
        draw(canvas);
        // Pending drawing is flushed before the snapshot so that the encoded image includes it.
        canvas.Flush();
        using var image = surface.Snapshot();
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }

    /// <summary>
    /// Text that fits is returned as one line. Otherwise every break between words is tried, and
    /// the one with the shortest longer line wins; strict &lt; keeps the earliest break on ties. A
    /// single word comes back unsplit, and either line may still be wider than maxWidth. Runs of
    /// spaces collapse to single spaces when the text is split.
    /// </summary>
    private static List<string> WrapToTwoLines(string text, SKFont font, float maxWidth)
    {
        var normalised = text ?? string.Empty;
        if (font.MeasureText(normalised) <= maxWidth)
        {
            return [normalised];
        }

        var words = normalised.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var bestBreakIndex = 1;
        var bestLongestLineWidth = float.MaxValue;
        for (var breakIndex = 1; breakIndex < words.Length; breakIndex++)
        {
            var firstLineWidth = font.MeasureText(string.Join(' ', words[..breakIndex]));
            var secondLineWidth = font.MeasureText(string.Join(' ', words[breakIndex..]));
            var longestLineWidth = Math.Max(firstLineWidth, secondLineWidth);
            if (longestLineWidth < bestLongestLineWidth)
            {
                bestBreakIndex = breakIndex;
                bestLongestLineWidth = longestLineWidth;
            }
        }

        return words.Length >= 2
            ? [string.Join(' ', words[..bestBreakIndex]), string.Join(' ', words[bestBreakIndex..])]
            : [normalised];
    }

    /// <summary>
    /// Shows up to two decimals with trailing zeros dropped, and always uses a dot: 98.5 gives
    /// "98.5%" and 100 gives "100%".
    /// </summary>
    private static string FormatPercent(decimal percent) =>
        percent.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "%";

    /// <summary>
    /// The returned paint is owned by the caller, which disposes it with using.
    /// </summary>
    private static SKPaint Stroke(string color, float width) => new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Stroke,
        StrokeWidth = width,
        Color = SKColor.Parse(color),
    };

    private static SKPaint Fill(string color) => new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Fill,
        Color = SKColor.Parse(color),
    };
}
