namespace LordaLin.Imms.ViewModels;

/// <summary>Whether symptoms are preselected from the contract.</summary>
public enum ContractSymptomSelectionPolicy
{
    DoNotSelect,
    SelectFromAllSymptoms,
}
