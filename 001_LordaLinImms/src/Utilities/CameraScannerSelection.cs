namespace LordaLin.Imms.Utilities;

/// <summary>The value the scanner settled on and how it was chosen.</summary>
public sealed record CameraScannerSelection(
    string Value,
    CameraScannerTargetKind TargetKind,
    CameraScannerCompletionMethod Method,
    int VisibleCandidateCount);
