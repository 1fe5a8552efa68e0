/*
 * Immutable records that bundle a torque report's tokens, result text with its colours, chart axis
 * range with an optional recorded percent, and PNG image bytes.
 */
namespace LordaLin.Imms.Utilities;

public sealed record BteTorqueReport(
    IReadOnlyDictionary<string, object?> Tokens,
    BteTorqueReportResult Result,
    BteTorqueReportChart Chart,
    byte[] ResultImagePng,
    byte[] ChartImagePng);

public sealed record BteTorqueReportResult(string Text, string BackgroundColor, string TextColor, string LabelColor);

/// <summary>
/// RecordedPercent may be null, and ToolBand stays true unless the caller passes false.
/// </summary>
public sealed record BteTorqueReportChart(
    decimal AxisMinPercent,
    decimal AxisMaxPercent,
    decimal? RecordedPercent,
    string RecordedLabel,
    bool ToolBand = true);
