/*
 * Setter runs the value through setFilter if one is set, stores the result and always notifies,
 * even when the value is unchanged.
 */
using System;

public class SyncValue<T> {
    public Func<T, T> setFilter;

    private T _val = default(T);
    public readonly ValEvent<T> onUpdate = new ValEvent<T>();

    public T value {
        get { return _val; }
        set {
            _val = (setFilter == null) ? value : setFilter(value);
            this.onUpdate.Invoke(_val);
        }
    }
}
