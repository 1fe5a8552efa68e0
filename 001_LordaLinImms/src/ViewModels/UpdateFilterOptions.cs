namespace LordaLin.Imms.ViewModels;

/// <summary>Which updates an update list shows; the values are the picker item ids.</summary>
public enum UpdateFilterOptions
{
    AllUpdates = 0,
    CaseUpdates = 100,
    AllWorkTicketUpdates = 200,
    AllWorkTicketComments = 300,
}
