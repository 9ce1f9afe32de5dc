/*
 * Shows up to three copies of orig spread evenly along the sibling ArcRect, one per remaining
 * draw.
 */
using UnityEngine;
using UnityEngine.UI;

public class RemainDrawTimes : MonoBehaviour {
	ArcRect arcRect;
	public GameObject orig;

	GameObject[] cards = new GameObject[3];

	void Awake () {
		arcRect = GetComponent<ArcRect>();
		for(int i = 0; i < cards.Length; i++) {
			cards[i] = orig.CopyTo(transform);
		}
	}

	public void SetTimes(int times) {
		for(int i = 0; i < cards.Length; i++) {
			cards[i].SetActive(i < times);
			if(i < times) {
				// With two times, the rates are 1/3 and 2/3.
				arcRect.Get((float)(i + 1) / (System.Math.Min(times, cards.Length) + 1)).Apply(cards[i].transform);
			}
		}
	}
}
