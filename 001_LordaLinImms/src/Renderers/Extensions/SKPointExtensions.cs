/*
 * Scales a point's X and Y by one factor, and computes X² + Y² without a square root.
 */
using SkiaSharp;
using System;

namespace LordaLin.Imms.Renderers.Extensions;

public static class SKPointExtensions {
	public static SKPoint Scale(this SKPoint size, float scale) {
		return new SKPoint(size.X * scale, size.Y * scale);
	}
	
	/// <summary>
	/// The sum is computed in double and cast to float, so (3, 4) gives 25.
	/// </summary>
	public static float GetMagnitudeSquared(this SKPoint point) {
		return (float)(Math.Pow(point.X, 2.0) + Math.Pow(point.Y, 2.0));
	}
}
