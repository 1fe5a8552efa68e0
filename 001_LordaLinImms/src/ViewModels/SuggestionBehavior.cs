namespace LordaLin.Imms.ViewModels;

/// <summary>How a suggested value is chosen.</summary>
public enum SuggestionBehavior
{
    Auto,
    Specified,
}
