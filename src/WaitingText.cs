/*
 * Animates a waiting message by appending zero to three dots, advancing one dot every half second.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class WaitingText : MonoBehaviour {
	Text text;
	int dot;
	EverySpan span = new EverySpan(0.5f);

	void Awake () {
		text = GetComponent<Text>();
	}

	void Update () {
		if(!span.Check(Time.deltaTime)) {
			return;
		}
		dot = (dot + 1) % 4;
		text.text = "请稍等" + string.Empty.PadRight(dot, '.');
	}
}
