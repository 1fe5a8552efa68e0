using System;

namespace LordaLin.Imms.Renderers.TweenSupport.Betwixt {
	/// <summary>
	/// The ease shapes, each built from its "in" curve: out mirrors it, in-out runs in for the
	/// first half and out for the second.
	/// </summary>
	public static class Ease {
		public static readonly IEase Cubic = new MirroredEase(CubicImpl.In);

		private sealed class MirroredEase(Func<float, float> easeIn) : IEase {
			public float In(float percent) => easeIn(percent);

			public float Out(float percent) => 1 - easeIn(1 - percent);

			public float InOut(float percent) => percent < 0.5f
				? easeIn(percent * 2) / 2
				: 1 - easeIn((1 - percent) * 2) / 2;
		}
	}
}
