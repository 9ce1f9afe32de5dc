/*
 * Packages a subscribe and unsubscribe pair with an optional init that pushes the current value,
 * so a caller can bind, release later, and run init to sync at once. The factory overloads build
 * these from ValEvent, SyncValue and SyncList sources.
 */
using System;
using UnityEngine;

public class BindSession {
	public Action bind;
	public Action release;
	public Action init;

	public BindSession(Action _bind, Action _release, Action _init = null) {
		bind = _bind;
		release = _release;
		// A no-op default lets callers invoke init without a null check.
		init = _init ?? (() => {});
	}

	public static BindSession Create<T>(ValEvent<T> wrapper, Action<T> action) {
		return new BindSession(
			() => wrapper.Add(action),
			() => wrapper.Remove(action)
		);
	}

	public static BindSession Create<T>(SyncValue<T> sync, Action<T> action, bool init = true) {
		var bind = Create(sync.onUpdate, action);
		if(init) {
			bind.init = () => action(sync.value);
		}
		return bind;
	}


	public static BindSession Create<T>(SyncList<T> list, Action<System.Collections.Generic.IEnumerable<T>> action, bool init = true) {
		var bind = Create(list.onUpdate, action);
		if(init) {
			bind.init = () => action(list.values);
		}
		return bind;
	}

	public static BindSession Create<TData, TView>(SyncList<TData> list, ViewList<TData, TView> view, bool init = true) where TView : BaseUIGroup {
		var bind = Create(list.onUpdate, view.Adapt);
		if(init) {
			bind.init = () => view.Adapt(list.values);
		}
		return bind;
	}
}
