/*
 * A tween action that sets target's local scale between from and to.
 */
using UnityEngine;

namespace Tweener {
	public class Scale : TweenerAction {
		public Vector3 from;
		public Vector3 to;
		public Transform target;

		protected override void Dot(float value) {
			target.localScale = Vector3.Lerp(from, to, value);
		}
	}
}
