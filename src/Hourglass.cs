/*
 * Shows a two-stage turn timer: a 20-second quick bar runs first, then the remaining slow time
 * counts down with an m:ss label, after which the object deactivates. Both stages count toward a
 * wall-clock end time, so frame hitches don't stretch the countdown.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class Hourglass : MonoBehaviour {
	public ProgressBar quickPlay, slowPlay;
	public Text slowTime;

	const float quickThinkTime = 20f;
	const float slowThinkTime = 300f;
	private DateTime endTime;
	private float remainSlowTime;
	private int state;

	void Update () {
		switch(state) {
			default:
				gameObject.SetActive(false);
				break;
			case 1://fast play
				var quickTotal = (endTime - DateTime.Now).TotalSeconds;
				if(quickPlay.SetValue((float)quickTotal, quickThinkTime) <= 0f) {
					// The slow deadline is set only when the quick stage runs out, so the slow
					// budget is untouched during quick play.
					endTime = DateTime.Now + TimeSpan.FromSeconds(remainSlowTime);
					SetState(2);
				}
				break;
			case 2://slow play
				var leftTotal = (endTime - DateTime.Now).TotalSeconds;
				if(slowPlay.SetValue((float)leftTotal, slowThinkTime) <= 0f) {
					SetState(0);
				}
				SetSlowTimeText(((float)leftTotal));
				break;
		}
	}

	void SetSlowTimeText(float time) {
		int _time = (int)time;
		// For example, 125.7 seconds shows as 2:05.
		slowTime.text = string.Format("{0}:{1}",
			_time / 60,
			(_time % 60).ToString("D2")
		);
	}

	void SetState(int _state) {
		state = _state;
		quickPlay.transform.localScale = Vector3.one * (state == 1 ? 1f : 0.75f);
		slowPlay.transform.localScale = Vector3.one * (state == 2 ? 1f : 0.75f);
	}

	public void StartTiming(float _remainSlow) {
		quickPlay.SetValue(quickThinkTime, quickThinkTime);
		slowPlay.SetValue(_remainSlow, slowThinkTime);
		SetSlowTimeText(_remainSlow);
		remainSlowTime = _remainSlow;

		endTime = DateTime.Now + TimeSpan.FromSeconds(quickThinkTime);
		SetState(1);
		gameObject.SetActive(true);
	}
}
