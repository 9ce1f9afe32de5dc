/*
 * Lets the player pick exactly two hand cards to discard. ShowHand stores the callback, fills the
 * card views and resets the selection. Each card click goes through ChangeSelect, which toggles
 * the card's id, refuses a third pick and refreshes the counter. Confirm appears only at two
 * picks, passes the chosen ids to the callback and closes; Cancel closes without calling it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SelectDiscardWindow : BaseWindow
{
    /// <summary>
    /// The hint text and the Confirm condition both depend on this count.
    /// </summary>
    const int needSelect = 2;

    [BindPath("Layout")]
    ViewListRoot viewlistrootLayout;
    [BindPath("Hint")]
    Text textHint;
    [BindPath("Buttons", "Confirm")]
    Button buttonConfirm;
    [BindPath("Buttons", "Cancel")]
    Button buttonCancel;

    ViewList<CardInfo, SelectCard> cardList;

    Action<int[]> confirm;

    List<int> selected = new List<int>();

    public static SelectDiscardWindow sington { get { return Sington<SelectDiscardWindow>.instance; } }

    public SelectDiscardWindow()
    {
        cardList = viewlistrootLayout.Build<CardInfo, SelectCard>();
        buttonConfirm.onClick.AddListener(ConfirmSelect);
        buttonCancel.onClick.AddListener(Hide);
    }

    void ConfirmSelect()
    {
        confirm(selected.ToArray());
        Hide();
    }

    public void ShowHand(IEnumerable<CardInfo> cards, Action<int[]> _confirm)
    {
        confirm = _confirm;
        Show();
        cardList.Adapt(cards);
        // SetData has just switched every highlight off, so clearing the list here keeps the
        // highlights and the ids in step.
        selected.Clear();
        UpdateCount();
    }

    void UpdateCount()
    {
        textHint.text = $"弃掉两张手牌, 可抽一张牌\n{selected.Count}/{needSelect}";
        buttonConfirm.gameObject.SetActive(selected.Count == needSelect);
    }

    /// <summary>
    /// Returns whether the card is selected after the click, and SelectCard uses that to show or
    /// hide its highlight.
    /// </summary>
    bool ChangeSelect(int cardId)
    {
        if(selected.Contains(cardId))
        {
            selected.Remove(cardId);
            UpdateCount();
            return false;
        }
        else
        {
            // A third card is ignored, and returning false keeps its highlight off.
            if (selected.Count == needSelect)
                return false;
            selected.Add(cardId);
            UpdateCount();
            return true;
        }
    }

    class SelectCard : BaseUIGroup, IView<CardInfo>
    {
        [BindPath("Toggle", "Active")]
        GameObject gameobjectActive;
        [BindPath("Card")]
        CardView card;
        public SelectCard(GameObject _go) : base(_go)
        {
            card.onClick = () =>
            {
                // The id comes from the card the view currently shows, so reused views report the
                // right card.
                gameobjectActive.SetActive(SelectDiscardWindow.sington.ChangeSelect(card.card.id));
            };
        }

        public void SetData(CardInfo _data)
        {
            card.SetCard(_data);
            gameobjectActive.SetActive(false);
        }
    }

    protected override void Escape()
    {
        Hide();
    }
}
