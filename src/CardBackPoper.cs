using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
/// <summary>
/// Keeps a fanned stack of card backs laid out along the sibling ArcRect; inactive cards are pooled
/// in pool and reused before new copies of orig are made.
/// </summary>
public class CardBackPoper : MonoBehaviour {
	ArcRect arcRect;
	public GameObject orig;
	public Vector2 bornPos;

	Stack<Transform> cards = new Stack<Transform>();
	Stack<Transform> pool = new Stack<Transform>();

	IEnumerator tween;

	void Awake () {
		arcRect = GetComponent<ArcRect>();
	}

	void Update () {
		if(tween != null) {
			if(tween.MoveNext()) {

			} else {
				tween = null;
			}
		}
	}

	/// <summary>
	/// Deactivates every shown card and moves it to the pool, so later Push calls reuse them
	/// instead of copying orig again.
	/// </summary>
	public void Clear() {
		foreach(Transform _card in cards) {
			_card.gameObject.SetActive(false);
			pool.Push(_card);
		}
		cards.Clear();
	}

	/// <summary>
	/// New cards start at bornPos with zero scale, then ReposTween grows and spreads every card
	/// onto the arc.
	/// </summary>
	public void Push(int count) {
		var nextSet = TransformMerge.zero;
		nextSet.position = bornPos;
		
		for(int i = 0; i < count; i++) {
			var _card = pool.Count > 0 ? pool.Pop() : orig.CopyTo(transform).transform;
			_card.gameObject.SetActive(true);
			_card.SetAsLastSibling();

			nextSet.Apply(_card);
			cards.Push(_card);
		}

		tween = ReposTween();
	}

	/// <summary>
	/// Throws if the stack is empty. The caller owns the popped card and should hand it back
	/// through ReturnInst.
	/// </summary>
	public Transform Pop() {
		var _card = cards.Pop();
		tween = ReposTween();
		return _card;
	}

	public void ReturnInst(Transform inst) {
		inst.gameObject.SetActive(false);
		pool.Push(inst);
	}

	/// <summary>
	/// Snapshots the targets once, so cards pushed or popped mid-tween wait for the next
	/// ReposTween. Arc rates run 1/(count+1) to count/(count+1), centred on the arc; with 3 cards
	/// that is 0.25, 0.5 and 0.75.
	/// </summary>
	IEnumerator ReposTween() {
		int i = 0;
		int total = cards.Count + 1;
		var _tweenList = cards.Select(_card => new {
			target = _card,
			fromSet = TransformMerge.From(_card),
			toSet = arcRect.Get(((float)(++i) / total))
		}).ToList();

		foreach(var rate in SundryTools.Frames(0.2f)) {
			foreach(var _tween in _tweenList) {
				TransformMerge.Lerp(_tween.fromSet, _tween.toSet, rate).Apply(_tween.target);
			}
			yield return null;
		}
	}

	public void Rehand(object msg) {
		tween = RehandTween();
	}

	/// <summary>
	/// Collapses all cards to bornPos, then chains into ReposTween to fan them out again.
	/// </summary>
	IEnumerator RehandTween() {
		var bornSet = TransformMerge.zero;
		bornSet.position = bornPos;
		var _tweenList = cards.Select(_card => new {
			target = _card,
			fromSet = TransformMerge.From(_card),
			toSet = bornSet
		}).ToList();

		foreach(var rate in SundryTools.Frames(0.2f)) {
			foreach(var _tween in _tweenList) {
				TransformMerge.Lerp(_tween.fromSet, _tween.toSet, rate).Apply(_tween.target);
			}
			yield return null;
		}
		tween = ReposTween();
		yield return null;
	}
}
