namespace LordaLin.Imms.ViewModels;

/// <summary>The state of writing a preset to the wrench; None until a write starts.</summary>
public enum SnapOnWrenchPresetWriteState
{
    None,
    Writing,
    Succeeded,
    Failed,
}
