/*
 * Wraps a GameObject as a group that exposes its own T component, bound through an empty path.
 */
using UnityEngine;

public class SingleUI<T> : BaseUIGroup where T : Component {
    [BindPath]
    private T componentSelf;
    public SingleUI(GameObject _go) : base(_go) {}

    public T ui => this.componentSelf;
}
