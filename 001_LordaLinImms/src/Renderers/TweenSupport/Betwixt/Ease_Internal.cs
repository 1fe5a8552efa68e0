/*
 * Easing curves that map animation progress from 0 to 1 to an eased fraction. The power curves
 * provide In forms. The sine, exponential, circular, elastic and bounce curves provide Out forms.
 * Back dips below zero before it reaches 1.
 */
using System;
using LordaLin.Imms.Renderers.TweenSupport.Betwixt.Properties;

namespace LordaLin.Imms.Renderers.TweenSupport.Betwixt
{
	// F(t) = t^2
	internal static class QuadraticImpl
	{
		public static float In(float percent)
		{
			return (float)Math.Pow(percent, 2);
		}
	}


	// F(t) = t^3
	internal static class CubicImpl
	{
		public static float In(float percent)
		{
			return (float)Math.Pow(percent, 3);
		}
	}


	/// <summary>
	/// F(t) = t^4
	/// </summary>
	internal static class QuarticImpl
	{
		public static float In(float percent)
		{
			return (float)Math.Pow(percent, 4);
		}
	}


	/// <summary>
	/// F(t) = t^5
	/// </summary>
	internal static class QuinticImpl
	{
		public static float In(float percent)
		{
			return (float)Math.Pow(percent, 5);
		}
	}


	internal static class SineImpl
	{
		private const double HalfPi = Math.PI / 2;

		public static float Out(float percent)
		{
			// Quarter sine wave: 0 at t = 0 and 1 at t = 1, rising fastest at the start.
			return (float)Math.Sin(percent * HalfPi);
		}
	}


	internal static class ExponentialImpl
	{
		public static float Out(float percent)
		{
			// Gives 0 at t = 0 but 1 - 2^-10 ≈ 0.999, not 1, at t = 1.
			return (float)(1 - Math.Pow(2, -10 * percent));
		}
	}


	internal static class CircImpl
	{
		public static float Out(float percent)
		{
			// Quarter circle from 0 to 1; t = 0.5 gives √0.75 ≈ 0.866.
			return (float)Math.Sqrt(1 - Math.Pow(percent - 1, 2));
		}
	}


	internal static class BackImpl
	{
		private const float BackOvershoot = 1.70158f;
		private const float BackOvershoot1 = 2.70158f;

		public static float In(float percent)
		{
			// At t = 0.5 this gives 0.25 × (1.351 − 1.702) ≈ −0.088; t = 1 gives exactly 1.
			return (float)Math.Pow(percent, 2) * ((BackOvershoot1 * percent) - BackOvershoot);
		}
	}


	[UsedImplicitly]
	internal static class ElasticImpl
	{
		public static float Out(float percent)
		{
			// Decaying sine around 1: t = 0 gives 1 + sin(−π/2) = 0, and t = 1 gives about 1.0005.
			return (float)(1 + (Math.Pow(2, -10 * percent) * Math.Sin((percent - .075) * (2 * Math.PI) / .3)));
		}
	}


	[UsedImplicitly]
	internal static class BounceImpl
	{
		private const float BounceEaseDenominator = 2.75f;
		private const double BounceOvershoot = 7.5625;

		/// <summary>
		/// Four parabolas that break at 1/2.75, 2/2.75 and 2.5/2.75, each later one with a higher
		/// floor of 0.75, 0.9375 and 0.984375; t = 0.5 gives 0.765625 and t = 1 gives 1.
		/// </summary>
		public static float Out(float percent)
		{
			if (percent < (1 / BounceEaseDenominator))
			{
				return (float)(BounceOvershoot * Math.Pow(percent, 2));
			}
			else if (percent < (2 / BounceEaseDenominator))
			{
				var adj = percent - (1.5f / BounceEaseDenominator);

				return (float)(BounceOvershoot * Math.Pow(adj, 2) + .75);
			}
			else if (percent < (2.5f / BounceEaseDenominator))
			{
				var adj = percent - (2.25f / BounceEaseDenominator);

				return (float)(BounceOvershoot * Math.Pow(adj, 2) + .9375);
			}
			else
			{
				var adj = percent - (2.625f / BounceEaseDenominator);

				return (float)(BounceOvershoot * Math.Pow(adj, 2) + .984375);
			}
		}
	}
}
