/*
 * Drives every TweenerAction on its GameObject. After delay seconds it moves time forward or
 * backward, handles the end according to playType, and pushes the clamped 0..1 rate to each
 * action.
 */
using UnityEngine;

namespace Tweener {
	[DisallowMultipleComponent]
	public class TweenerCtrl : MonoBehaviour {
		public float delay;
		public float during = 1;
		public bool reverse;
		public TweenerPlayType playType;

		public float rate { get {
			return Mathf.Clamp01(timeRate / during);
		} set {
			timeRate = Mathf.Clamp01(value) * during;
		}}

		float timeRate;
		float delayPass;

		TweenerAction[] actions;

		void Awake() {
			rate = reverse ? 1 : 0;
			actions = GetComponents<TweenerAction>();
		}

		void Update() {
			if(delayPass < delay) {
				delayPass += Time.deltaTime;
				return;
			}
			// The rate getter clamps, so overshoot past either end still reads as 0 or 1.
			timeRate += reverse ? (-Time.deltaTime) : Time.deltaTime;
			
			switch(playType) {
				case TweenerPlayType.Once:
					// The 0.001 margins treat a rate within one thousandth of the end as finished.
					if(reverse ? (rate < 0.001f) : (rate > 0.999f)) {
						enabled = false;
					}
					break;
				case TweenerPlayType.Loop:
					if(reverse) {
						if(rate < 0.001f) {
							rate = 1;
							// Resetting delayPass makes each loop and each ping-pong turn wait for
							// delay again.
							delayPass = 0;
						}
					} else {
						if(rate > 0.999f) {
							rate = 0;
							delayPass = 0;
						}
					}
					break;
				case TweenerPlayType.PingPong:
					if(reverse ? (rate < 0.001f) : (rate > 0.999f)) {
						reverse = !reverse;
						delayPass = 0;
					}
					break;
			}
			foreach(var action in actions) {
				action.SetTo(rate);
			}
		}


		public void Replay() {
			delayPass = 0;
			rate = reverse ? 1 : 0;
			Play();
		}

		public void Replay(bool forward) {
			reverse = !forward;
			Replay();
		}

		public void Play() {
			enabled = true;
			// Update runs at once so the actions get the rate this frame; this also adds one
			// Time.deltaTime.
			Update();
		}

		public void Play(bool forward) {
			reverse = !forward;
			Play();
		}

		public void PlayTurn() {
			reverse = !reverse;
			Play();
		}

		public void SetTo(float _rate) {
			rate = _rate;
			Update();
		}
	}
}
