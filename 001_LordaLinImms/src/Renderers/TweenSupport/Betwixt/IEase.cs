/*
 * Easing contract in which each method maps a progress percent to an eased value in In, Out and
 * InOut forms; EaseFunc matches one such mapping.
 */
using LordaLin.Imms.Renderers.TweenSupport.Betwixt.Properties;

namespace LordaLin.Imms.Renderers.TweenSupport.Betwixt {
	public delegate float EaseFunc(float percent);

	public interface IEase {
		[UsedImplicitly]
		float In(float percent);

		[UsedImplicitly]
		float Out(float percent);

		[UsedImplicitly]
		float InOut(float percent);
	}
}
