/*
 * A case's pin on a drawing takes its background colour from its SR state's colour, or the base
 * pin colour when no state is set.
 */
using System.Drawing;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

/// <summary>
/// Drawing pin model for case entities.
/// </summary>
public sealed class CaseDrawingPinModel : DrawingPinModel
{
    public CaseDrawingPinModel(long entityId = 0) : base(entityId) { }
    public override DrawingObjectType EntityType => DrawingObjectType.Case;
    
    public SRState? State { get; set; }

    public HashSet<long>? SrSymptomIds { get; set; }

    public override int BackgroundArgbColor
    {
        get
        {
            var state = State;

            if (state == null)
            {
                return base.BackgroundArgbColor;
            }

            var color = state.Color;

            return color.ToArgbColor();
        }
    }

    /// <summary>
    /// A null State counts as not open, because the null-conditional gives null and null == true is
    /// false.
    /// </summary>
    public bool IsOpen => State?.IsOpen == true;
}
