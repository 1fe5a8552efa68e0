/*
 * Gives the activity entity kind: Sr is 0 and Wt is 1.
 */
namespace LordaLin.Imms.ViewModels;

public enum ActivityEntityType
{
    Sr = 0,
    Wt = 1
}
