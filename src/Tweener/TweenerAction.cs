/*
 * The base for tween effects: the controller's linear rate is reshaped by curve before each
 * subclass applies it.
 */
using UnityEngine;

namespace Tweener {
	[RequireComponent(typeof(TweenerCtrl))]
	public abstract class TweenerAction : MonoBehaviour {
		public AnimationCurve curve = new AnimationCurve(
			new Keyframe(0, 0),
			new Keyframe(1, 1)
		);
		public void SetTo(float rate) {
			Dot(curve.Evaluate(rate));
		}
		protected abstract void Dot(float value);
	}
}
