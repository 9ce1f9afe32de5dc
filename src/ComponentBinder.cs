/*
 * Resolves name paths under a root Transform one level at a time with Transform.Find. Each level
 * found is cached in a tree, so paths that share a prefix look it up once. An empty path returns
 * the root itself. A missing step returns null and is not cached, so a later call searches again.
 */
using System.Collections.Generic;
using UnityEngine;

public class ComponentBinder {
    public ComponentBinder(GameObject _go) {
        this.root = new NodeLevel(_go.transform);
    }

    private NodeLevel root;

    public Transform Get(params string[] path) {
        return root.Get(0, path);
    }

    private class NodeLevel {
        private Transform val;
        private Dictionary<string, NodeLevel> children = new Dictionary<string, NodeLevel>();

        public NodeLevel(Transform _val) {
            this.val = _val;
        }

        public Transform Get(int i, string[] path) {
            if (i < path.Length) {
                if (!this.children.TryGetValue(path[i], out NodeLevel next)) {
                    Transform valTrans = this.val.Find(path[i]);
                    if (valTrans == null) {
                        return null;
                    }
                    this.children.Add(path[i], next = new NodeLevel(valTrans));
                }
                return next.Get(i + 1, path);
            }
            return this.val;
        }
    }
}
