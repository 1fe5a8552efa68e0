/*
 * Adds the press time to a tracked touch, used to detect long taps.
 */
using System;
using SkiaScene.TouchManipulation;

namespace LordaLin.Imms.Renderers
{
    public class SplnxTouchManipulationInfo : TouchManipulationInfo
    {
        public DateTime PressedTime { get; set; }
    }
}
