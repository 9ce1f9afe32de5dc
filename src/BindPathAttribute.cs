/*
 * Holds the child-name path used to find a field's node under the root.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public class BindPathAttribute : Attribute {
    public string[] path;

    public BindPathAttribute(params string[] _path) {
        this.path = _path;
    }
}
