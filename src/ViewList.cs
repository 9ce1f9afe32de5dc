/*
 * Maps a data sequence onto pooled views. Adapt filters the data, then fills and shows one view
 * per item in order, spawning views only when the pool runs short. Views left over are hidden, so
 * after Adapt the shown views form a prefix of the pool, which shown relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ViewList<TData, TView> where TView : BaseUIGroup {
    public Func<TData, bool> filter;

    private Func<TView> spawn;
    private Action<TData, TView> setData;
    private List<TView> pool = new List<TView>();

    public ViewList(Func<TView> _spawn, Action<TData, TView> _setData) {
        this.spawn = _spawn;
        this.setData = _setData;
    }

    public void Adapt(IEnumerable<TData> dataSet) {
        dataSet = dataSet ?? new TData[0];
        if (filter != null) {
            dataSet = dataSet.Where(d => filter(d));
        }
        int index = 0;
        foreach (TData data in dataSet) {
            // The pool only grows: with 5 pooled views and 3 items, views 0 to 2 are filled and
            // views 3 and 4 are hidden.
            if (index >= pool.Count) {
                pool.Add(this.spawn());
            }
            TView view = pool[index++];
            this.setData?.Invoke(data, view);
            view.Show();
        }
        while (index < pool.Count) {
            pool[index++].Hide();
        }
    }

    public TView GetViewByIndex(int index) {
        return index < pool.Count && pool[index].shown ? pool[index] : null;
    }

    public IEnumerable<TView> shown => pool.TakeWhile(v => v.shown);
}
