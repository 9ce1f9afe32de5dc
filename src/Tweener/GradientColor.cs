/*
 * A tween action that sets one interpolated colour on every listed Graphic; by default it fades
 * from white to transparent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Tweener {
	public class GradientColor : TweenerAction {
		public List<Graphic> targets;
		public Color from = Color.white;
		public Color to = new Color(1,1,1,0);

		protected override void Dot(float value) {
			var color = Color.Lerp(from, to, value);
			foreach(var target in targets) {
				target.color = color;
			}
		}
	}
}
