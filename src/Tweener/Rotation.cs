/*
 * A tween action that lerps Euler angles, so 0 to 360 on z spins one full turn.
 */
using UnityEngine;

namespace Tweener {
	public class Rotation : TweenerAction {
		public Vector3 from;
		public Vector3 to;
		public Transform target;

		protected override void Dot(float value) {
			target.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, value));
		}
	}
}
