/*
 * Typed multicast event. The IValEvent.Invoke overload casts an object payload to T for callers
 * that do not know the type.
 */
using System;

public class ValEvent<T> : IValEvent {
    private Action<T> action;

    public ValEvent() {}

    public void Add(Action<T> listener) {
        action += listener;
    }

    public void Remove(Action<T> listener) {
        action -= listener;
    }

    public void Clear() {
        action = null;
    }

    public void Invoke(T val) {
        action?.Invoke(val);
    }

    void IValEvent.Invoke(object obj) {
        this.Invoke((T)obj);
    }

    public void AddOnce(Action<T> listener) {
        Action<T> action = null;
        // The local is declared null first so the lambda can refer to its own delegate, remove
        // itself, then run the listener just once.
        action = (T _val) => {
            this.Remove(action);
            listener(_val);
        };
        this.Add(action);
    }
}
