/*
 * Maps a 0..1 value onto an Image fill amount, rescaled into the clamp range.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour {
	public Image bar;
	[SerializeField, HideInInspector]
	float _val;
	[SerializeField, HideInInspector]
	Vector2 _clamp = new Vector2(0, 1);

	public float val {//0~1
		get { return _val; }
		set {
			_val = Mathf.Clamp01(value);
			bar.fillAmount = Mathf.Lerp(clamp.x, clamp.y, _val);
		}
	}

	public Vector2 clamp {//0~1
		get { return _clamp; }
		set {
			var _x = Mathf.Clamp01(value.x);
			_clamp = new Vector2(_x, Mathf.Clamp(value.y, _x, 1));
		}
	}

	/// <summary>
	/// Returns the unclamped ratio, so -1 of 20 returns -0.05 while the bar shows 0; a total of 0
	/// gives 0.
	/// </summary>
	public float SetValue(float value, float total) {
		if(total == 0) {
			val = 0;
			return 0;
		} else {
			var _ret = value / total;
			val = _ret;
			return _ret;
		}
	}
}
