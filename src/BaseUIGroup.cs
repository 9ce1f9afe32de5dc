/*
 * Wraps a UI GameObject and fills its fields by reflection when it is built. The GameObject is
 * either loaded from a prefab named after the concrete type or passed in by the caller. GameObject
 * or Component fields marked BindPath get the node at that path. Sub-group fields marked BindPath
 * get a new group built on that node, and those marked AutoRelate are remembered. Show activates
 * the object, binds the BindSession values from RelativeValues, then recurses into the remembered
 * sub-groups and otherAutoRelate. Hide deactivates the object and releases them the same way, and
 * OnShow and OnHide fire after these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public abstract class BaseUIGroup {
    public event Action OnShow;
    public event Action OnHide;

    /// <summary>
    /// Sessions bound by the last BindRelative; ReleaseRelative releases and empties it.
    /// </summary>
    private List<BindSession> relative = new List<BindSession>();
    private List<FieldInfo> autoRelate = new List<FieldInfo>();
    protected readonly List<BaseUIGroup> otherAutoRelate = new List<BaseUIGroup>();

    protected BaseUIGroup() {
        // The prefab path comes from the runtime type, so a subclass named LoginWindow loads
        // Prefab/LoginWindow.
        this.go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>($"Prefab/{this.GetType().Name}"));
        this.BindComponents();
    }

    protected BaseUIGroup(GameObject _go) {
        this.go = _go;
        this.BindComponents();
    }

    public GameObject go { get; private set; }
    public bool shown {
        get => go.activeSelf;
        set {
            if (value) {
                this.Show();
            } else {
                this.Hide();
            }
        }
    }

    public virtual void Show() {
        go.SetActive(true);
        this.BindRelative();

        this.OnShow?.Invoke();
    }

    public virtual void Hide() {
        go.SetActive(false);
        this.ReleaseRelative();

        this.OnHide?.Invoke();
    }

    /// <summary> 绑定界面中所有的可绑定组件 </summary>
    private void BindComponents() {
        // One binder serves the whole walk over base types, so path lookups cached for one class
        // are reused by the next.
        this.BindComponents(this.GetType(), new ComponentBinder(go));
    }

    private void BindComponents(Type type, ComponentBinder binder) {
        // DeclaredOnly plus the recursion below visits each field once, in the class that declares
        // it.
        foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
            // 组件绑定
            if (fieldInfo.FieldType == typeof(GameObject) || fieldInfo.FieldType.IsSubclassOf(typeof(Component))) {
                object[] attrs = fieldInfo.GetCustomAttributes(typeof(BindPathAttribute), true);
                // Fields without BindPath, or whose path is not found, keep their current value.
                if (attrs.Length == 0) {
                    continue;
                }
                Transform bindProp = binder.Get(((BindPathAttribute)attrs[0]).path);
                if (bindProp == null) {
                    continue;
                }
                // For component fields the value is whatever GetComponent of the field's type
                // returns on the found node.
                fieldInfo.SetValue(this, fieldInfo.FieldType == typeof(GameObject) ? bindProp.gameObject : (object)bindProp.GetComponent(fieldInfo.FieldType));
            }
            // 子 UI 组件绑定
            else if (fieldInfo.FieldType.IsSubclassOf(typeof(BaseUIGroup))) {
                object[] attrs = fieldInfo.GetCustomAttributes(typeof(BindPathAttribute), true);
                if (attrs.Length > 0) {
                    Transform bindProp = binder.Get(((BindPathAttribute)attrs[0]).path);
                    // A sub-group can only be built here if its type has a constructor taking a
                    // GameObject; otherwise the field stays unset.
                    ConstructorInfo constructorInfo = fieldInfo.FieldType.GetConstructor(new Type[] { typeof(GameObject) });
                    if (bindProp != null && constructorInfo != null) {
                        fieldInfo.SetValue(this, constructorInfo.Invoke(new object[] { bindProp.gameObject }));
                    }
                }
                // AutoRelate is checked apart from BindPath, so a field assigned elsewhere also
                // joins, as long as it is non-null when Show runs.
                attrs = fieldInfo.GetCustomAttributes(typeof(AutoRelateAttribute), true);
                if (attrs.Length > 0) {
                    this.autoRelate.Add(fieldInfo);
                }
            }
        }
        // The walk stops below BaseUIGroup, so for C : B : BaseUIGroup it scans C, then B, and
        // never BaseUIGroup's own fields.
        if (type.BaseType != typeof(BaseUIGroup)) {
            this.BindComponents(type.BaseType, binder);
        }
    }

    /// <summary>
    /// 获得 UI 相关的值组
    /// </summary>
    protected virtual IEnumerable<BindSession> RelativeValues() {
        yield break;
    }

    /// <summary>
    /// Evaluated on each use, so the field values are read at Show or Hide time and null fields are
    /// skipped.
    /// </summary>
    private IEnumerable<BaseUIGroup> subUIGroup =>
        this.autoRelate.Select(f => f.GetValue(this) as BaseUIGroup).Where(g => g != null)
        .Concat(this.otherAutoRelate);

    private void BindRelative() {
        // A second Show without a Hide releases the old sessions first, so none is bound twice.
        if (this.relative.Count > 0) {
            this.ReleaseRelative();
        }
        this.relative.AddRange(this.RelativeValues());
        foreach (var rel in this.relative) {
            // Each session is bound before it is initialised; sub-groups are bound only after all
            // of this group's own sessions.
            rel.bind();
            rel.init();
        }
        foreach (var sub in this.subUIGroup) {
            sub.BindRelative();
        }
    }

    private void ReleaseRelative() {
        foreach (var rel in this.relative) {
            rel.release();
        }
        this.relative.Clear();
        foreach (var sub in this.subUIGroup) {
            sub.ReleaseRelative();
        }
    }
}
