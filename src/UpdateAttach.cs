/*
 * Runs an IEnumerator one step per frame on a component added to attach or to a shared "_Timer"
 * object, and removes the component when the enumerator ends.
 */
using UnityEngine;

public class UpdateAttach : MonoBehaviour {
	System.Collections.IEnumerator action;

	static GameObject _sington = null;

	static GameObject GetSington() {
		if(_sington == null) {
			_sington = new GameObject("_Timer");
		}
		return _sington;
	}

	void Update () {
		if(!action.MoveNext()) {
			Destroy(this);
		}
	}

	public static void Start(System.Collections.IEnumerator _action, GameObject attach = null) {
		(attach ?? GetSington()).AddComponent<UpdateAttach>().action = _action;
	}
}
