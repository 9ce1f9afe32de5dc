/*
 * A tween action that moves target's local position linearly from from to to.
 */
using UnityEngine;

namespace Tweener {
	public class Position : TweenerAction {
		public Vector3 from;
		public Vector3 to;
		public Transform target;

		protected override void Dot(float value) {
			target.localPosition = Vector3.Lerp(from, to, value);
		}
	}
}
