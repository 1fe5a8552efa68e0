/*
 * Reactive state for moving a drawing pin: whether repositioning is allowed, its progress state
 * and update permission.
 */
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public sealed partial class BaseDrawingPinUpdateModel : ReactiveObject
{
    [Reactive] private bool allowPinReposition;
    [Reactive] private DrawingPinRepositionState repositionState;
    [Reactive] private bool hasUpdatePermissions;
}
