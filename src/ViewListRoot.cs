/*
 * Builds a ViewList whose views are made by cloning origin under this transform and passing the
 * clone to TView's GameObject constructor.
 */
using System.Reflection;
using UnityEngine;

public class ViewListRoot : MonoBehaviour {
	public GameObject origin;

	public ViewList<TData, TView> Build<TData, TView>() where TView : BaseUIGroup, IView<TData> {
		var ctor = typeof(TView).GetConstructor(new[]{typeof(GameObject)});
		return new ViewList<TData, TView>(
			() => ctor.Invoke(new object[]{
				origin.CopyTo(transform)
			}) as TView,
			(_data, _view) => {
				_view.SetData(_data);
			}
		);
	}
}
