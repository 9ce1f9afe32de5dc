/*
 * Flips an Image between lit and unlit star sprites with a scale-and-spin animation from two
 * curves, swapping the sprite partway through. Update steps the enumerator that SetState set,
 * which replaces any running one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
public class StarSwitch : MonoBehaviour {
	public Sprite star, noStar;
	public AnimationCurve scaleCurve;
	public AnimationCurve rotateCurve;
	public float animDuring;
	Image image;
	IEnumerator anim;
	bool nowLighting;

	void Awake () {
		image = GetComponent<Image>();
	}

	public void SetState(bool lighting) {
		anim = StartSwitching(lighting).GetEnumerator();
	}

	void Update () {
		if(anim != null) {
			if(anim.MoveNext()) {

			} else {
				anim = null;
			}
		}
	}

	IEnumerable StartSwitching(bool lighting) {
		transform.localScale = Vector3.one;
		// Scale and sprite first snap to the committed state, so an interrupted animation restarts
		// from that look.
		image.sprite = nowLighting ? star : noStar;

		if(lighting == nowLighting) {
			yield break;
		}
		nowLighting = lighting;
		float _time = 0;

		bool _imgChanged = false;
		while(_time < animDuring) {
			_time += Time.deltaTime;
			float _rate = Mathf.Clamp01(_time / animDuring);
			if(!lighting)
				_rate = 1 - _rate;
			transform.localScale = Vector3.one * scaleCurve.Evaluate(_rate);
			transform.localRotation = Quaternion.Euler(0, 0, rotateCurve.Evaluate(_rate) * 360);
			if(!_imgChanged) {
				if(lighting ? _rate > 0.4f : _rate < 0.4f) {
					image.sprite = lighting ? star : noStar;
					_imgChanged = true;
				}
			}
			yield return null;
		}
	}
}
