namespace LordaLin.Imms.Actions;

/// <summary>
/// Additional instructions for executing an unit of work.
/// </summary>
public enum UpdateActionInstruction
{
    /// <summary>
    /// The only instruction: it stops details from being shown after the unit of work completes.
    /// </summary>
    SkipDetailsDisplay = 0
}
