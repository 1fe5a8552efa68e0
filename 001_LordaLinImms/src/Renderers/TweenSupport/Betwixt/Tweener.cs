using System;

namespace LordaLin.Imms.Renderers.TweenSupport.Betwixt {
	/// <summary>
	/// Moves a value from start to end over a duration, shaped by an ease. Advanced by
	/// <see cref="Update"/>; stops by itself once the duration has passed.
	/// </summary>
	public sealed class Tweener<T> {
		private readonly EaseFunc ease;
		private readonly LerpFunc<T> lerp;
		private float elapsed;

		public Tweener(T start, T end, float duration, EaseFunc ease, LerpFunc<T>? lerp) {
			StartValue = start;
			EndValue = end;
			Duration = duration;
			this.ease = ease ?? throw new ArgumentNullException(nameof(ease));
			this.lerp = lerp ?? DefaultLerp() ?? throw new ArgumentNullException(nameof(lerp));
			Value = start;
			Running = true;
		}

		public T StartValue { get; }
		public T EndValue { get; }
		public float Duration { get; }
		public T Value { get; private set; }
		public bool Running { get; private set; }

		public void Update(float elapsedTime) {
			if (!Running) {
				return;
			}

			elapsed += elapsedTime;
			if (elapsed >= Duration) {
				Stop(true);
				return;
			}

			Value = lerp(StartValue, EndValue, ease(elapsed / Duration));
		}

		/// <summary>Stops the tween; with <paramref name="complete"/> the value jumps to the end.</summary>
		public void Stop(bool complete) {
			Running = false;
			if (complete) {
				elapsed = Duration;
				Value = EndValue;
			}
		}

		private static LerpFunc<T>? DefaultLerp() {
			if (typeof(T) == typeof(float)) {
				return (LerpFunc<T>)(object)new LerpFunc<float>((start, end, percent) => start + (end - start) * percent);
			}

			if (typeof(T) == typeof(double)) {
				return (LerpFunc<T>)(object)new LerpFunc<double>((start, end, percent) => start + (end - start) * percent);
			}

			return null;
		}
	}
}
