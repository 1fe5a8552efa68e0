namespace LordaLin.Imms.ViewModels;

/// <summary>The frame an export result opens in.</summary>
public enum FramePreference
{
    CenterFrame,
    RightFrame,
}
