// UnityTween moves a value over time through copies of the tweens it is given: linear or eased, after a delay,
// reporting change and finish; a second tween of a type that does not allow concurrency cancels the first.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Zalnonex.Platform.Tweening;
using Zalnonex.Platform.Tweening.Easing;

namespace Zalnonex.Platform.Tests.Layout
{
	/// <summary>
	/// Each test gets a fresh target with a RectTransform and its own UnityTween.
	/// </summary>
	public class TweenTests
	{
		readonly GameObject _target;
		readonly UnityTween _unityTween;

		public TweenTests()
		{
			Host.Reset();
			_target = new GameObject("target");
			_target.AddComponent<RectTransform>();
			_unityTween = _target.AddComponent<UnityTween>();
		}

		/// <summary>
		/// A tween of the target's anchoredPosition that always starts from (0, 0).
		/// </summary>
		TweenAnchoredPosition Move(Vector2 to, float duration, float delay = 0f)
		{
			var tween = new TweenAnchoredPosition();
			tween.begin = Vector2.zero;
			tween.finish = to;
			tween.duration = duration;
			tween.delay = delay;
			tween.obj = _target;
			return tween;
		}

		Vector2 position => ((RectTransform)_target.transform).anchoredPosition;

		[Fact]
		public void TweenMovesTheValueOverItsDurationAndFinishesOnce()
		{
			TweenAnchoredPosition tween = Move(new Vector2(100f, 40f), 1f);
			int finished = 0;
			tween.OnMotionFinish += target => finished++;
			_unityTween.Add(tween);

			// Five frames of 0.1 s are half of the 1 s duration. The range around 50 allows for
			// frame timing, and y stays 0.4 × x because both axes share one progress and 40 / 100
			// = 0.4.
			Host.RunFrames(5, 0.1f);
			Assert.InRange(position.x, 35f, 55f);
			Assert.Equal(position.x * 0.4f, position.y, 3);
			Assert.True(_unityTween.isPlaying);

			// Thirteen frames reach 1.3 s, past the duration: the exact finish value, one finish
			// call, and nothing left playing.
			Host.RunFrames(8, 0.1f);
			Assert.Equal(new Vector2(100f, 40f), position);
			Assert.Equal(1, finished);
			Assert.False(_unityTween.isPlaying);
		}

		[Fact]
		public void DelayHoldsTheBeginValueAndEaseShapesTheMotion()
		{
			var values = new List<float>();
			var tween = new TweenFloatValue();
			tween.begin = 0f;
			tween.finish = 1f;
			tween.duration = 1f;
			tween.delay = 0.5f;
			tween.ease = Ease.EaseInOutQuad;
			tween.OnMotionChange += target => values.Add(((TweenFloatValue)target).currentValue);
			_unityTween.Add(tween);

			// Four frames are 0.4 s, still inside the 0.5 s delay, so each reported value is the
			// begin value 0.
			Host.RunFrames(4, 0.1f);
			Assert.All(values, value => Assert.Equal(0f, value));
			Host.RunFrames(4, 0.1f);
			// At 0.8 s the motion is 0.3 s in. Ease-in-out quad gives 2 × 0.3² = 0.18 there, where
			// linear would give 0.3.
			Assert.InRange(values[values.Count - 1], 0.01f, 0.2f); // eased in: slower than linear (0.3)
			Host.RunFrames(10, 0.1f);
			Assert.Equal(1f, values[values.Count - 1]);
		}

		[Fact]
		public void ANewPositionTweenCancelsTheRunningOneButFloatTweensRunTogether()
		{
			_unityTween.Add(Move(new Vector2(100f, 0f), 1f));
			Host.RunFrames(3, 0.1f);
			// This move is added 0.3 s into the first one. Ending at (0, -50) rather than
			// somewhere toward x 100 shows the first move was cancelled.
			_unityTween.Add(Move(new Vector2(0f, -50f), 0.5f));
			Host.RunFrames(10, 0.1f);
			Assert.Equal(new Vector2(0f, -50f), position);

			var results = new float[2];
			for (int i = 0; i < 2; i++)
			{
				// A copy for each pass, so each handler writes its own slot and not the slot of
				// the shared loop variable's last value.
				int index = i;
				var tween = new TweenFloatValue();
				tween.finish = 10f * (i + 1);
				tween.duration = 0.3f;
				tween.OnMotionFinish += target => results[index] = ((TweenFloatValue)target).currentValue;
				_unityTween.Add(tween);
			}
			// After 0.6 s both 0.3 s tweens have finished, each with its own value, so they ran
			// side by side.
			Host.RunFrames(6, 0.1f);
			Assert.Equal(new[] { 10f, 20f }, results);
		}
	}
}
