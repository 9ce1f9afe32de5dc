/*
 * Slides target's x toward a goal each frame, moving by rate times the remaining distance but at
 * least minSpeed. Once within minSpeed it snaps to the goal and disables itself.
 */
using UnityEngine;
public class Magnet : MonoBehaviour {
	public RectTransform target;
	public float rate;
	public float minSpeed;
	float magnetTo;

	public void StartMagnet(float _to) {
		magnetTo = _to;
		enabled = true;
	}

	void Update() {
		float dist = Mathf.Abs(magnetTo - target.anchoredPosition.x);
		if(dist > minSpeed) {
			float spd = Mathf.Max(dist * rate, minSpeed);
			if(magnetTo < target.anchoredPosition.x) {
				spd = -spd;
			}
			target.anchoredPosition += new Vector2(spd, 0);
		} else {
			var _pos = target.anchoredPosition;
			_pos.x = magnetTo;
			target.anchoredPosition = _pos;
			enabled = false;
		}
	}
}
