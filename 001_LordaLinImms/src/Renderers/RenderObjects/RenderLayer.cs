/*
 * Flag set of render layers in which each layer has its own bit; Empty is zero, and All, minus
 * one, sets every bit.
 */
using System;

namespace LordaLin.Imms.Renderers.RenderObjects
{
    [Flags]
    public enum RenderLayer
    {
        Empty = 0,
        Assembly = 1,
        Label = 2,
        RedBadge = 4,
        LockOut = 8,
        Pin = 16,
        All = -1,
    }
}
