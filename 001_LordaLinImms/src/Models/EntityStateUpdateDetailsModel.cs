/*
 * Holds one entity state update's details as nullable strings, plus whether it can be undone;
 * derives from BaseShouldReloadModel.
 */
namespace LordaLin.Imms.Models;

public sealed class EntityStateUpdateDetailsModel : BaseShouldReloadModel
{
    public string? Created { get; set; } = null;

    public string? CreatedBy { get; set; } = null;

    public string? FromStatus { get; set; } = null;

    public string? StateReason { get; set; } = null;

    public string? ExpectedReleaseDate { get; set; } = null;

    public string? Description { get; set; } = null;

    public string? Undone { get; set; } = null;

    public string? UndoneBy { get; set; } = null;

    public bool CanBeUndone { get; set; } = false;
}
