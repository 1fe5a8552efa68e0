namespace LordaLin.Imms.ViewModels;

/// <summary>Whether the user is checked in to a production cell or not.</summary>
public enum ProductionCellState
{
    CheckIn,
    CheckOut,
}
