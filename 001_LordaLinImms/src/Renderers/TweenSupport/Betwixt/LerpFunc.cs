/*
 * Interpolates between start and end by a progress percent, for any type T.
 */
namespace LordaLin.Imms.Renderers.TweenSupport.Betwixt {
	public delegate T LerpFunc<T>(T start, T end, float percent);
}
