namespace LordaLin.Imms.Utilities;

/// <summary>What the scanner found in one camera frame.</summary>
public sealed record CameraScannerFrame(
    TimeSpan Timestamp,
    long Generation,
    CameraScannerMode Mode,
    double PreviewAspectRatio,
    IReadOnlyList<CameraScannerCandidate>? Candidates);
