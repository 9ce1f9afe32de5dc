/*
 * List wrapper that invokes onUpdate with the backing list after each change. Remove fires only
 * when an item was actually removed, AddRange ignores null, and SetValues treats null as empty.
 * Listeners receive the live list itself, so later edits show through any reference they keep.
 */
using System;
using System.Collections.Generic;

public class SyncList<T> {
    private List<T> _vals = new List<T>();
    public readonly ValEvent<IEnumerable<T>> onUpdate = new ValEvent<IEnumerable<T>>();

    public T this[int index] {
        get { return _vals[index]; }
        set {
            this._vals[index] = value;
            this.onUpdate.Invoke(this._vals);
        }
    }

    public int count => _vals.Count;

    public void Add(T item) {
        _vals.Add(item);
        this.onUpdate.Invoke(this._vals);
    }

    public void SetValues(IEnumerable<T> items) {
        // Replaces the list rather than refilling it, so a list reference handed out earlier stops
        // tracking further changes.
        _vals = new List<T>(items ?? new T[0]);
        this.onUpdate.Invoke(this._vals);
    }

    public void AddRange(IEnumerable<T> items) {
        if (items == null) {
            return;
        }
        _vals.AddRange(items);
        this.onUpdate.Invoke(this._vals);
    }

    public void Insert(int index, T item) {
        _vals.Insert(index, item);
        this.onUpdate.Invoke(this._vals);
    }

    public bool Remove(T item) {
        bool result = _vals.Remove(item);
        if (result) {
            this.onUpdate.Invoke(this._vals);
        }
        return result;
    }

    public void RemoveAt(int index) {
        _vals.RemoveAt(index);
        this.onUpdate.Invoke(this._vals);
    }

    public bool Contains(T item) {
        return _vals.Contains(item);
    }

    public void Clear() {
        _vals.Clear();
        this.onUpdate.Invoke(this._vals);
    }

    public IEnumerable<T> values => _vals;

    public int IndexOf(T item) {
        return _vals.IndexOf(item);
    }
}
