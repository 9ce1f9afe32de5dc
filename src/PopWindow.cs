/*
 * A modal message with a row of buttons, built in a fluent style: Adapt(text) returns an adapter,
 * each Push adds a labelled button with an optional action, and Confirm shows the window with
 * them. A click on any button runs its action and then closes the window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopWindow : BaseWindow
{
    [BindPath("Panel", "Text")]
    Text textText;
    [BindPath("Button")]
    ViewListRoot viewlistrootButton;

    ViewList<BtnAction, ButtonGroup> btnList;

    static PopWindow sington { get { return Sington<PopWindow>.instance; } }

    public PopWindow()
    {
        // The button rows come from the view list root found under "Button", with one ButtonGroup
        // per BtnAction.
        btnList = viewlistrootButton.Build<BtnAction, ButtonGroup>();
    }

    public static IActionAdapter Adapt(string text)
    {
        return new ActionAdapter() { popText = text };
    }

    protected override void Escape()
    {
        Hide();
    }

    public static void Cancel()
    {
        sington.Hide();
    }

    class ActionAdapter : IActionAdapter
    {
        public string popText;
        List<BtnAction> actions = new List<BtnAction>();

        /// <summary>
        /// The window appears before its text and buttons are filled, so every Confirm replaces
        /// what an earlier popup showed.
        /// </summary>
        public void Confirm()
        {
            PopWindow.sington.Show();
            PopWindow.sington.textText.text = popText;
            PopWindow.sington.btnList.Adapt(actions);
        }

        public IActionAdapter Push(string _text, Action _action)
        {
            actions.Add(new BtnAction() { text = _text, action = _action });
            // Returning the adapter lets Push calls be chained before Confirm.
            return this;
        }
    }

    public interface IActionAdapter
    {
        /// <summary>
        /// With no action, the button only closes the window.
        /// </summary>
        IActionAdapter Push(string _text, Action _action = null);
        void Confirm();
    }

    class ButtonGroup : BaseUIGroup, IView<BtnAction>
    {
        [BindPath()]
        Button buttonSelf;
        [BindPath("Text")]
        Text textText;

        Action onClick;

        public ButtonGroup(GameObject _go) : base(_go)
        {
            // The stored action runs first and the window hides after it, so an action that calls
            // Confirm again still ends with the popup hidden.
            buttonSelf.onClick.AddListener(() => { onClick?.Invoke(); PopWindow.sington.Hide(); });
        }

        public void SetData(BtnAction _data)
        {
            textText.text = _data.text;
            onClick = _data.action;
        }
    }

    class BtnAction
    {
        public string text;
        public Action action;
    }
}
