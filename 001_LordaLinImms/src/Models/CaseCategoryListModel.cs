/*
 * Lists one case category; only HasCasesToDisplay can change after construction.
 */
namespace LordaLin.Imms.Models;

public record CaseCategoryListModel(
    long Id,
    string Name,
    bool HasCasesToDisplay)
{
    public bool HasCasesToDisplay { get; set; } = HasCasesToDisplay;
}
