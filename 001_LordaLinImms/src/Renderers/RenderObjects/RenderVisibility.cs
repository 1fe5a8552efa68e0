/*
 * Visibility flags with one bit per member; All, minus one, sets every bit.
 */
using System;

namespace LordaLin.Imms.Renderers.RenderObjects
{
    [Flags]
    public enum RenderVisibility
    {
        RenderLayer = 1,
        ActiveEntity = 2,
        Isolation = 4,
        CustomColorFilter = 8,
        All = -1,
    }
}
