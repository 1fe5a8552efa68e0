/*
 * Copies a drawing pin's pin id, drawing id, X and Y coordinates and display name into saved form
 * and rebuilds a pin model from them.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public class CaseCreateDrawingPinAutoSave
{
    public long DrawingPinId { get; set; }

    public long DrawingId { get; set; }

    public float X { get; set; }

    public float Y { get; set; }

    public string? DisplayName { get; set; }

    private CaseCreateDrawingPinAutoSave()
    {
    }

    public CaseCreateDrawingPinAutoSave(DrawingPinModel model)
    {
        ArgumentNullException.ThrowIfNull(model);

        DrawingPinId = model.DrawingPinId;
        DrawingId = model.DrawingId;
        X = model.X;
        Y = model.Y;
        DisplayName = model.DisplayName;
    }

    /// <summary>
    /// Always produces a CaseDrawingPinModel, typed as DrawingPinModel, whatever subtype was
    /// captured. Only the five stored values are set on it.
    /// </summary>
    public DrawingPinModel ToDrawingPinModel()
    {
        return new CaseDrawingPinModel(0)
                {
                    DrawingPinId = DrawingPinId,
                    DrawingId = DrawingId,
                    X = X,
                    Y = Y,
                    DisplayName = DisplayName
                };
    }
}
