/*
 * Windows are parented under a shared root canvas, which InitRoot must set before any window is
 * built. Stage windows form a stack: showing one hides the shown top without popping it, then
 * pushes itself. Hiding a stage window first closes every open non-stage window registered in
 * onCloseTop, then pops the stack and shows the window below. The Escape key reaches the last
 * active child of the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public abstract class BaseWindow : BaseUIGroup {
    private static Stack<BaseWindow> windowStack = new Stack<BaseWindow>();
    private static HashSet<BaseWindow> allShownWindow = new HashSet<BaseWindow>();
    private static Action onCloseTop;

    public static Transform rootCanvas { get; private set; }

    private bool popStack = true;
    public BaseWindow() {
        this.go.transform.SetParent(rootCanvas, false);
    }

    public static void InitRoot(Transform root) {
        rootCanvas = root;
    }

    protected virtual bool isStageWindow => false;

    public override void Show() {
        base.Show();
        // Moving to last sibling draws the window on top and makes it the one EscapeTopWindow
        // picks.
        this.go.transform.SetAsLastSibling();

        allShownWindow.Add(this);

        if (this.isStageWindow) {
            if (windowStack.Count > 0) {
                BaseWindow top = windowStack.Peek();
                if (top.shown) {
                    top.HideToStack();
                }
            }
            windowStack.Push(this);
        } else {
            onCloseTop += this.Hide;
        }
    }

    public override void Hide() {
        base.Hide();
        allShownWindow.Remove(this);

        if (this.isStageWindow) {
            // HideToStack clears popStack, so a window covered by a new stage window stays on the
            // stack; the flag is then reset.
            if (popStack) {
                onCloseTop?.Invoke();
                windowStack.Pop();
                if (windowStack.Count > 0) {
                    // That window is popped before Show because Show pushes it again: with stack
                    // [A, B], hiding B leaves [A] with A shown.
                    windowStack.Pop().Show();
                }
            } else {
                popStack = true;
            }
        } else {
            onCloseTop -= this.Hide;
        }
    }

    private void HideToStack() {
        popStack = false;
        this.Hide();
    }

    public static void EscapeTopWindow() {
        // Picks the last active child of the root in sibling order, then matches it to a shown
        // window.
        GameObject _top = rootCanvas.Cast<Transform>().Select(_child => _child.gameObject).LastOrDefault(_go => _go.activeSelf);
        BaseWindow topWin = allShownWindow.FirstOrDefault(_win => _win.go == _top);
        if (topWin != null) {
            topWin.Escape();
        }
    }

    /// <summary>
    /// 当需要退出当前页面时执行，只支持浅退出
    /// </summary>
    protected virtual void Escape() {}
}
