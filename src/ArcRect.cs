/*
 * Lays points on a circular arc whose chord spans the rect's width and whose top touches its upper
 * edge. Get maps rate 0..1 to -maxAngle..+maxAngle, with a matching tilt.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class ArcRect : MonoBehaviour {
	public float maxAngle;

	RectTransform rectTransform;
	float r;
	Vector2 c = Vector2.zero;

	void Awake () {
		rectTransform = transform as RectTransform;
		Rebuild();
	}

	public TransformMerge Get(float rate, bool sibling = false) {
		float angle = maxAngle * Mathf.LerpUnclamped(-1, 1, rate);
		var answerQuat = Quaternion.Euler(0, 0, -angle);
		angle *= Mathf.Deg2Rad;
		Vector3 answer = c + r * new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
		if(sibling) {
			answer += transform.localPosition;
		}
		return new TransformMerge {
			position = answer,
			scale = Vector3.one,
			rotation = answerQuat
		};
	}

	Rect rect { get { return rectTransform.rect; } }

	public void Rebuild() {
		if(maxAngle == 0) { return; }
		// For example, width 200 and maxAngle 30 give r = 100 / 0.5 = 200.
		r = rect.width * 0.5f / Mathf.Sin(maxAngle * Mathf.Deg2Rad);
		c = new Vector2(rect.center.x, rect.yMax - r);
	}
}
