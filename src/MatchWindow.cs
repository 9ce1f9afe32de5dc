/*
 * Turns the match events that MatchMgr raises into the on-screen match: the score line, the round
 * banner, the player's hand laid out on an arc, the enemy's card backs, three colored fields, and
 * the menus of choices for the player. RelativeValues binds each MatchMgr event to a handler here,
 * and most handlers start coroutines through UpdateAttach.Start that tween card views. Every card
 * view on screen sits in cardViewMap under its card id until RecycleCardView returns it to
 * cardViewPool for GenCardView to reuse. The player's choices become MatchAction buttons in
 * SelectActionMask; these send queries to MatchMgr with the session id of the latest MyCanPlay,
 * and then DoneMyRound clears that id. StartMatch and each closed IpponWindow send QueryImOK,
 * unless the game has finished, in which case the window hides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public partial class MatchWindow : BaseWindow
{
    [BindPath("MainScore")]
    Text textMainScore;

    [BindPath("SelfName")]
    Text textSelfName;

    [BindPath("EnemyName")]
    Text textEnemyName;

    [BindPath("FieldLayout")]
    RectTransform recttransformFieldLayout;

    [BindPath("FieldOrig")]
    GameObject gameobjectFieldOrig;

    [BindPath("Draw")]
    Button buttonDraw;

    [BindPath("Draw", "Remain")]
    RemainDrawTimes remaindrawtimesRemain;

    [BindPath("WhoRound")]
    Text textWhoRound;

    [BindPath("ThinkTime")]
    Hourglass hourglassThinkTime;

    [BindPath("EnemyHand")]
    CardBackPoper cardbackpoperEnemyHand;

    [BindPath("Card")]
    RectTransform recttransformCard;

    [BindPath("Card", "Arc")]
    ArcRect arcrectArc;

    [BindPath("CardOrig")]
    GameObject gameobjectCardOrig;

    [BindPath("CardBackOrig")]
    GameObject gameobjectCardBackOrig;

    [BindPath("Mask")]
    SelectActionMask selectActionMask;

    /// <summary>
    /// The array index is the field id that PlayCardHappened.targetField, the targets of dispel and
    /// boom, and play actions all refer to.
    /// </summary>
    FieldView[] fields;
    /// <summary>
    /// Ippons won by each side, shown by UpdateMainScore; reset only in InitAll.
    /// </summary>
    int selfIppon;
    int enemyIppon;
    /// <summary>
    /// The latest MyCanPlay, or null when no move is pending; its sessionId goes with every play or
    /// discard query, and DoneMyRound clears it.
    /// </summary>
    MatchMgr.MyCanPlay currCanPlayInfo;
    /// <summary>
    /// True from ShowIppon until the IpponWindow is closed by the player (SawScoreDone) or by the
    /// next StartIppon.
    /// </summary>
    bool checkingIppon;
    /// <summary>
    /// Set by the GameFinish event. While it is non-null, Surrender does nothing, ShowIppon takes
    /// the surrender path if bySurrender is set, and SawScoreDone hides this window and clears it
    /// again.
    /// </summary>
    MatchMgr.GameFinish gameResult;

    /// <summary>
    /// A card view is added by GenCardView and removed only by RecycleCardView, so this map covers
    /// cards in hand, on fields and still fading out.
    /// </summary>
    Dictionary<int, CardView> cardViewMap = new Dictionary<int, CardView>();
    Stack<CardView> cardViewPool = new Stack<CardView>();
    /// <summary>
    /// Card backs used by TweenNewDrawCard; they are deactivated before they are pushed back here.
    /// </summary>
    Stack<Transform> cardBackPool = new Stack<Transform>();

    public MatchWindow()
    {
        // Each read of copyField clones the field template again, so each FieldView gets its own
        // object.
        fields = new FieldView[]
        {
            new FieldView(copyField, CardColor.Red),
            new FieldView(copyField, CardColor.Green),
            new FieldView(copyField, CardColor.Blue),
        };
        // The draw button does not draw at once; it opens the discard picker, and the chosen cards
        // are sent as a discard.
        buttonDraw.onClick.AddListener(DrawSelectDiscard);
    }

    public static MatchWindow sington
    {
        get { return Sington<MatchWindow>.instance; }
    }

    protected override bool isStageWindow
    {
        get { return true; }
    }

    /// <summary>
    /// Builds a new copy of the field template under the layout on every read, not a cached one.
    /// </summary>
    GameObject copyField
    {
        get { return SundryTools.CopyTo(gameobjectFieldOrig, recttransformFieldLayout); }
    }

    /// <summary>
    /// Each BindSession links one MatchMgr event to the handler that reacts to it in this window.
    /// </summary>
    protected override IEnumerable<BindSession> RelativeValues()
    {
        yield return BindSession.Create<MatchMgr.StartIppon>(MatchMgr.sington.onStartIppon, OnStartIppon);
        yield return BindSession.Create<MatchMgr.StartRound>(MatchMgr.sington.onStartRound, OnStartRound);
        yield return BindSession.Create<MatchMgr.EnemyDrawCard>(MatchMgr.sington.onEnemyDrawCard, _msg =>
        {
            cardbackpoperEnemyHand.Push(_msg.count);
        });
        yield return BindSession.Create<MatchMgr.MyDrawCard>(MatchMgr.sington.onMyDrawCard, _msg =>
        {
            DrawCardTween(_msg.card);
        });
        yield return BindSession.Create<MatchMgr.DiscardHappened>(MatchMgr.sington.onDiscard, _msg =>
        {
            DiscardTween(_msg.byMe, _msg.card);
        });
        yield return BindSession.Create<MatchMgr.PlayCardHappened>(MatchMgr.sington.onPlayedCard, _msg =>
        {
            PlayCardTween(_msg.byMe, _msg.card, fields[_msg.targetField]);
        });
        yield return BindSession.Create<MatchMgr.Boomed>(MatchMgr.sington.onBoomed, _msg =>
        {
            CardBoomTween(_msg.cardId);
        });
        yield return BindSession.Create<MatchMgr.EnemyRehand>(MatchMgr.sington.onEnemyRehand, cardbackpoperEnemyHand.Rehand);
        yield return BindSession.Create<MatchMgr.MyRehand>(MatchMgr.sington.onMyRehand, _msg =>
        {
            // A rehand is animated as a coroutine: the old hand shrinks away first, then the new
            // cards are drawn in.
            UpdateAttach.Start(MyRehandTween(_msg.card), null);
        });
        yield return BindSession.Create<MatchMgr.MyCanPlay>(MatchMgr.sington.onMyCanPlay, OnCanPlayCard);
        yield return BindSession.Create<MatchMgr.TriggerEffect>(MatchMgr.sington.onSkillEffect, OnSkillEffect);
        yield return BindSession.Create<MatchMgr.Ippon>(MatchMgr.sington.onIppon, ShowIppon);
        // Only stored here; ShowIppon, SawScoreDone and Surrender read it later.
        yield return BindSession.Create<MatchMgr.GameFinish>(MatchMgr.sington.onFinish, _msg =>
        {
            gameResult = _msg;
        });
    }

    public void StartMatch(string enemyName)
    {
        // Show comes first so the bound widgets are live before names and reset state are written;
        // QueryImOK comes last, once the board is clean.
        Show();
        textSelfName.text = PlayerInfoMgr.sington.playerData.name;
        textEnemyName.text = enemyName;
        InitAll();
        MatchMgr.sington.QueryImOK();
    }

    /// <summary>
    /// Resets the score, banner, draw button, hourglass, enemy hand and every card view, ready for
    /// a new match.
    /// </summary>
    void InitAll()
    {
        selfIppon = 0;
        enemyIppon = 0;
        UpdateMainScore();
        textWhoRound.text = string.Empty;
        buttonDraw.gameObject.SetActive(false);
        hourglassThinkTime.gameObject.SetActive(false);
        cardbackpoperEnemyHand.Clear();
        ClearCardView();
    }

    void OnStartRound(MatchMgr.StartRound info)
    {
        // A mask or discard picker left open from the previous round is closed before the new
        // round's banner and timer start.
        selectActionMask.Hide();
        SelectDiscardWindow.sington.Hide();
        UpdateAttach.Start(StartRoundTween(info.myRound), null);
        hourglassThinkTime.StartTiming(info.thinkTime);
    }

    /// <summary>
    /// Flips the banner about its axis: 0.3s of turning until it is edge-on, the new text swapped
    /// in while it cannot be seen, then 0.3s turning back to flat from the opposite side.
    /// </summary>
    IEnumerator StartRoundTween(bool isMyRound)
    {
        Quaternion middle = Quaternion.Euler(0f, 90f, -90f);
        foreach (float rate in SundryTools.Frames(0.3f))
        {
            textWhoRound.transform.localRotation = Quaternion.Lerp(Quaternion.identity, middle, rate);
            yield return null;
        }
        textWhoRound.text = isMyRound ? "你的回合" : "对手回合";
        middle = Quaternion.Euler(0f, -90f, 90f);
        foreach (float rate in SundryTools.Frames(0.3f))
        {
            textWhoRound.transform.localRotation = Quaternion.Lerp(middle, Quaternion.identity, rate);
            yield return null;
        }
        // Snaps to flat in case the last rate from Frames stopped short of 1.
        textWhoRound.transform.localRotation = Quaternion.identity;
    }

    void UpdateMainScore()
    {
        // For example, 2 ippons won against 1 shows "2 : 1".
        textMainScore.text = string.Format("{0} : {1}", selfIppon, enemyIppon);
    }

    void OnCanPlayCard(MatchMgr.MyCanPlay info)
    {
        // The draw button appears only while draws remain; at 0 it hides, even though the info is
        // still stored for card actions.
        buttonDraw.gameObject.SetActive(info.remainDrawCount > 0);
        remaindrawtimesRemain.SetTimes(info.remainDrawCount);
        currCanPlayInfo = info;
    }

    void OnSkillEffect(MatchMgr.TriggerEffect info)
    {
        selectActionMask.ShowMask(info.trigger, MappingSkillEffect(info), true);
    }

    /// <summary>
    /// Builds one action per target and then a final "ignore" action. The sequence is lazy;
    /// ShowMask turns it into an array once. The foreach variable is new on each pass, so each
    /// lambda sends its own targetId.
    /// </summary>
    IEnumerable<MatchAction> MappingSkillEffect(MatchMgr.TriggerEffect info)
    {
        foreach (int targetId in info.targetId)
        {
            MatchAction _action = new MatchAction
            {
                action = () => MatchMgr.sington.QuerySelectEffect(info.sessionId, targetId),
            };
            switch (info.trigger.skill)
            {
                case "dispel":
                case "boom":
                    // For dispel and boom the target id is used as a field index, and the button
                    // takes the field's current color, with its base color as well when the field
                    // has been dyed.
                    FieldView field = fields[targetId];
                    _action.name = "移除";
                    _action.color = ViewColor.of[field.fieldColor];
                    if (field.fieldColor != field.baseColor)
                    {
                        _action.originColor = ViewColor.of[field.baseColor];
                    }
                    break;
                default:
                    _action.name = "发动";
                    _action.color = Color.white;
                    break;
            }
            yield return _action;
        }
        // The ignore choice sends -1 as the target in place of a real id.
        yield return new MatchAction
        {
            name = "忽略",
            color = Color.white,
            action = () => MatchMgr.sington.QuerySelectEffect(info.sessionId, -1),
        };
    }

    /// <summary>
    /// Async void so it can wait a second before showing the score breakdown; the bindings call it
    /// as a plain event handler.
    /// </summary>
    async void ShowIppon(MatchMgr.Ippon info)
    {
        checkingIppon = true;
        // A game ended by surrender skips the ippon count and the breakdown and only shows who
        // won.
        if (gameResult != null && gameResult.bySurrender)
        {
            IpponWindow.sington.ShowSurrender(gameResult.win);
        }
        else
        {
            if (info.myIppon)
            {
                selfIppon++;
            }
            else
            {
                enemyIppon++;
            }
            await Task.Delay(1000);
            // Splits the cards on each field by id / 1000: for example, with idOffset 2, card 2005
            // goes in the first list and card 1003 in the second. The first list gets
            // info.defensive and the second its negation.
            IpponWindow.sington.ShowIppon(
                ApartFieldScore(_id => _id / 1000 == info.idOffset, info.defensive),
                ApartFieldScore(_id => _id / 1000 != info.idOffset, !info.defensive),
                info.myIppon,
                gameResult != null);
            // The main score text waits until IpponWindow's score tween reports done, so the new
            // numbers appear after the animation; AddOnce means it runs for one completion.
            IpponWindow.sington.tweenScoreComplete.onUpdate.AddOnce(_complete => UpdateMainScore());
        }
        // Both paths subscribe here, so whichever closes the IpponWindow next, the player or
        // OnStartIppon, decides what follows.
        IpponWindow.sington.OnHide += SawScoreDone;
        hourglassThinkTime.gameObject.SetActive(false);
    }

    /// <summary>
    /// Yields one score entry per field, in field order, and then one extra defensive entry when
    /// that flag is set. For example, a field with two of this side's cards, one of them score2,
    /// gives baseScore 2 and addScore 2.
    /// </summary>
    IEnumerable<FieldScoreInfo> ApartFieldScore(Func<int, bool> filter, bool defensive)
    {
        foreach (FieldView _field in fields)
        {
            // Every card id on a field must still have a view in cardViewMap, since the lookup
            // throws otherwise.
            List<CardInfo> cards = _field.fieldCard.Where(filter).Select(_id => cardViewMap[_id].card).ToList();
            int _topCardId = _field.topCard;
            yield return new FieldScoreInfo
            {
                baseScore = cards.Count,
                addScore = cards.Sum(CardBonusScore),
                doubleScore = _topCardId > 0 && filter(_field.topCard) && cardViewMap[_topCardId].card.skill == "double",
            };
        }
        if (defensive)
        {
            yield return new FieldScoreInfo { defensiveScore = true };
        }
    }

    void OnStartIppon(MatchMgr.StartIppon info)
    {
        // If the breakdown is still on screen when the next ippon starts, the handler is removed
        // before Hide, so SawScoreDone cannot run for this hide and send a second QueryImOK.
        if (checkingIppon)
        {
            IpponWindow.sington.OnHide -= SawScoreDone;
            IpponWindow.sington.Hide();
            checkingIppon = false;
        }
        ClearCardView();
    }

    /// <summary>
    /// Runs once per ippon, since it unsubscribes itself. After the final ippon it closes the match
    /// window; otherwise it marks the player ready and asks for the next ippon.
    /// </summary>
    void SawScoreDone()
    {
        IpponWindow.sington.OnHide -= SawScoreDone;
        checkingIppon = false;
        if (gameResult != null)
        {
            Hide();
            gameResult = null;
            return;
        }
        textWhoRound.text = "已准备";
        MatchMgr.sington.QueryImOK();
    }

    /// <summary>
    /// Extra points from a card's skill: score1, score2 and score3 add 1, 2 and 3; any other skill
    /// adds 0.
    /// </summary>
    int CardBonusScore(CardInfo card)
    {
        switch (card.skill)
        {
            case "score1":
                return 1;
            case "score2":
                return 2;
            case "score3":
                return 3;
            default:
                return 0;
        }
    }

    void DrawSelectDiscard()
    {
        // Offers the hand in screen order; the ids the player picks come back through
        // DecideDrawDiscard.
        SelectDiscardWindow.sington.ShowHand(GetCurrHand().Select(_view => _view.card), DecideDrawDiscard);
    }

    void DecideDrawDiscard(int[] cardId)
    {
        // Relies on currCanPlayInfo being set, which holds while the draw button shows, as only
        // OnCanPlayCard can show it.
        MatchMgr.sington.QueryDiscard(currCanPlayInfo.sessionId, cardId);
        DoneMyRound();
    }

    /// <summary>
    /// Clearing currCanPlayInfo makes CardPlayAction offer nothing until the next MyCanPlay
    /// arrives.
    /// </summary>
    void DoneMyRound()
    {
        buttonDraw.gameObject.SetActive(false);
        currCanPlayInfo = null;
    }

    protected override void Escape()
    {
        // The confirm button calls Surrender; the cancel button has no action.
        PopWindow.Adapt("放弃本局比赛？").Push("确定", Surrender).Push("取消", null).Confirm();
    }

    void Surrender()
    {
        // Once the game has a result there is nothing left to give up, so the request is dropped.
        if (gameResult != null)
        {
            return;
        }
        // The screen stays blocked until MatchMgr calls back, and the callback hides the block.
        BlockScreen.sington.Show();
        MatchMgr.sington.QuerySurrender(BlockScreen.sington.Hide);
    }

    void ClearCardView()
    {
        // This copies the values first because RecycleCardView removes entries from the map while
        // the loop runs.
        foreach (CardView view in cardViewMap.Values.ToList())
        {
            RecycleCardView(view);
        }
        // Fields are reset after the views, so no field keeps ids whose views are gone.
        foreach (FieldView field in fields)
        {
            field.Reset();
        }
    }

    /// <summary>
    /// The view is removed by its card id; GenCardView pops it again and binds it to a new card.
    /// </summary>
    void RecycleCardView(CardView view)
    {
        cardViewMap.Remove(view.card.id);
        view.Hide();
        cardViewPool.Push(view);
    }

    /// <summary>
    /// Only views in Hand state count. Sibling order gives left-to-right order, because GenCardView
    /// moves each new view to the last sibling.
    /// </summary>
    List<CardView> GetCurrHand()
    {
        return cardViewMap.Values
            .Where(_view => _view.state == CardStateType.Hand)
            .OrderBy(_view => _view.go.transform.GetSiblingIndex())
            .ToList();
    }

    /// <summary>
    /// Uses total = hand + new + 1 so the slots i/total run from 1/total to (total-1)/total and
    /// never touch the arc ends. For example, 3 cards held and 2 drawn give total 6: the old cards
    /// go to 1/6, 2/6, 3/6 and the new ones to 4/6 and 5/6.
    /// </summary>
    void DrawCardTween(CardInfo[] _newCard)
    {
        List<CardView> currHand = GetCurrHand();
        Queue<CardView> newDraw = new Queue<CardView>(_newCard.Select(GenCardView));
        int total = currHand.Count + newDraw.Count + 1;
        UpdateAttach.Start(TweenCurrHandCard(currHand, total), null);
        // New views are marked Hand at once, so a GetCurrHand call during the animation already
        // includes them.
        foreach (CardView view in newDraw)
        {
            view.state = CardStateType.Hand;
        }
        // The new cards start at slot hand+1; TweenNewDrawCard chains itself for each following
        // card.
        UpdateAttach.Start(TweenNewDrawCard(newDraw, currHand.Count + 1, total), null);
    }

    CardView GenCardView(CardInfo card)
    {
        // Reuses a pooled view if one exists, else clones the card template under the Card rect.
        CardView view = cardViewPool.Count > 0
            ? cardViewPool.Pop()
            : new CardView(SundryTools.CopyTo(gameobjectCardOrig, recttransformCard));
        view.go.transform.SetAsLastSibling();
        view.SetCard(card);
        // The click handler is set again on every reuse so it captures this view.
        view.onClick = () => OnClickCard(view);
        // Writing by card id replaces any view already stored under that id.
        cardViewMap[card.id] = view;
        return view;
    }

    void OnClickCard(CardView view)
    {
        // Passes false, so tapping the background can close this menu without choosing.
        selectActionMask.ShowMask(view.card, CardPlayAction(view), false);
    }

    /// <summary>
    /// Runs when ShowMask turns it into an array, so it checks the state at click time. Cards not
    /// in hand, or clicked while no move is pending, get an empty menu.
    /// </summary>
    IEnumerable<MatchAction> CardPlayAction(CardView view)
    {
        if (view.state != CardStateType.Hand || currCanPlayInfo == null)
        {
            yield break;
        }
        // Cards not in canPlay get no play actions, but can still be discarded.
        CardCanPlay _canPlay = Array.Find(currCanPlayInfo.canPlay, _info => _info.cardId == view.card.id);
        if (_canPlay != null)
        {
            foreach (int fieldId in _canPlay.validField)
            {
                yield return GenPlayAction(view.card, fieldId);
            }
        }
        yield return new MatchAction
        {
            name = "弃牌",
            color = Color.white,
            action = () =>
            {
                // The lambda reads currCanPlayInfo when pressed; DoneMyRound then clears it, so
                // only one of these actions is sent per move.
                MatchMgr.sington.QueryDiscard(currCanPlayInfo.sessionId, new int[] { view.card.id });
                DoneMyRound();
            },
        };
    }

    /// <summary>
    /// The button shows the color the card will have on the field. originColor, a second color,
    /// stays clear unless a color change would show.
    /// </summary>
    MatchAction GenPlayAction(CardInfo card, int fieldId)
    {
        FieldView field = fields[fieldId];
        Color color = ViewColor.of[(CardColor)card.color];
        Color originColor = Color.clear;
        switch (card.skill)
        {
            case "dyeing":
                // A dyeing card on a field of another color shows that field's color as its
                // origin; the field id is cast straight to CardColor.
                if (fieldId != card.color)
                {
                    originColor = ViewColor.of[(CardColor)fieldId];
                }
                break;
            default:
                // A discolor card takes the field's current color, so the button shows that color
                // in place of the card's own.
                if (card.skill == "discolor")
                {
                    color = ViewColor.of[field.fieldColor];
                }
                // A dyed field, whose color differs from its base, also shows its base color.
                if (field.fieldColor != field.baseColor)
                {
                    originColor = ViewColor.of[field.baseColor];
                }
                break;
        }
        return new MatchAction
        {
            name = "打出",
            color = color,
            originColor = originColor,
            action = () =>
            {
                MatchMgr.sington.QueryPlayCard(currCanPlayInfo.sessionId, card.id, fieldId);
                DoneMyRound();
            },
        };
    }

    /// <summary>
    /// Moves every held card to its new slot in 0.3s, from wherever it stands now, so a tween that
    /// is cut short still ends on the arc.
    /// </summary>
    IEnumerator TweenCurrHandCard(List<CardView> hand, int total)
    {
        // Hand card i (from 1) moves from where it stands to its slot i/total on the arc.
        var _tweenList = hand.Select((_view, i) => new
        {
            target = _view,
            from = TransformMerge.From(_view.go.transform),
            to = arcrectArc.Get((float)(i + 1) / total, true),
        }).ToList();
        foreach (float rate in SundryTools.Frames(0.3f))
        {
            foreach (var tween in _tweenList)
            {
                TransformMerge.Lerp(tween.from, tween.to, rate).Apply(tween.target.go.transform);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Animates one drawn card: a card back grows and turns to edge-on as it flies from the origin
    /// toward half the distance to the final slot. Then the real card turns in from the opposite
    /// edge-on angle at half scale and lands in the slot. newDraw must hold at least one view,
    /// since Dequeue on an empty Queue throws.
    /// </summary>
    IEnumerator TweenNewDrawCard(Queue<CardView> newDraw, int order, int total)
    {
        CardView view = newDraw.Dequeue();
        TransformMerge final = arcrectArc.Get((float)order / total, true);
        Transform cardback = cardBackPool.Count > 0
            ? cardBackPool.Pop()
            : SundryTools.CopyTo(gameobjectCardBackOrig, recttransformCard).transform;
        cardback.SetAsLastSibling();
        cardback.gameObject.SetActive(true);
        TransformMerge cardbackFrom = TransformMerge.zero;
        TransformMerge cardbackTo = new TransformMerge
        {
            position = final.position / 2f,
            rotation = Quaternion.Euler(-90f, 0f, -90f),
            scale = Vector3.one / 0.3f,
        };
        foreach (float rate in SundryTools.Frames(0.3f))
        {
            TransformMerge.Lerp(cardbackFrom, cardbackTo, rate).Apply(cardback);
            yield return null;
        }
        // The back returns to the pool once its half of the flight is done, so a later card can
        // reuse it.
        cardback.gameObject.SetActive(false);
        cardBackPool.Push(cardback);
        // The next card's animation starts here, during this card's second half, so the draws
        // overlap instead of queuing.
        if (newDraw.Count > 0)
        {
            UpdateAttach.Start(TweenNewDrawCard(newDraw, order + 1, total), null);
        }
        view.Show();
        TransformMerge cardViewFrom = new TransformMerge
        {
            position = cardbackTo.position,
            rotation = Quaternion.Euler(90f, 0f, 90f),
            scale = Vector3.one * 0.5f,
        };
        foreach (float rate in SundryTools.Frames(0.3f))
        {
            TransformMerge.Lerp(cardViewFrom, final, rate).Apply(view.go.transform);
            yield return null;
        }
    }

    void DiscardTween(bool isMine, CardInfo[] card)
    {
        // For the player's own discards, ids with no view are skipped, the rest are marked Discard
        // so GetCurrHand drops them, and the remaining hand closes up with total = count + 1.
        if (isMine)
        {
            List<CardView> discard = card
                .Where(_info => cardViewMap.ContainsKey(_info.id))
                .Select(_info => cardViewMap[_info.id])
                .ToList();
            foreach (CardView view in discard)
            {
                view.state = CardStateType.Discard;
            }
            UpdateAttach.Start(DiscardTweenSelf(discard), null);
            List<CardView> currHand = GetCurrHand();
            UpdateAttach.Start(TweenCurrHandCard(currHand, currHand.Count + 1), null);
        }
        else
        {
            // The enemy's discards are shown one after another from a shared queue, each one
            // starting the next.
            UpdateAttach.Start(DiscardTweenEnemy(new Queue<CardInfo>(card)), null);
        }
    }

    /// <summary>
    /// Over 0.6s the discarded cards rise 200 units and fade to transparent, then they are
    /// recycled.
    /// </summary>
    IEnumerator DiscardTweenSelf(List<CardView> discard)
    {
        var _tweenList = discard.Select(_view =>
        {
            TransformMerge _from = TransformMerge.From(_view.go.transform);
            TransformMerge _to = _from;
            _to.position += new Vector3(0f, 200f);
            return new { view = _view, from = _from, to = _to };
        }).ToList();
        foreach (float rate in SundryTools.Frames(0.6f))
        {
            float _alpha = 1f - rate;
            foreach (var tween in _tweenList)
            {
                TransformMerge.Lerp(tween.from, tween.to, rate).Apply(tween.view.go.transform);
                tween.view.SetAlpha(_alpha);
            }
            yield return null;
        }
        foreach (CardView view in discard)
        {
            RecycleCardView(view);
        }
    }

    /// <summary>
    /// One enemy discard: a card back leaves the enemy hand and flies halfway toward a point above
    /// the window. The real card appears where the back stopped, settles on that point at full
    /// size, fades over 0.4s and is recycled.
    /// </summary>
    IEnumerator DiscardTweenEnemy(Queue<CardInfo> discard)
    {
        Transform cardback = cardbackpoperEnemyHand.Pop();
        // The target is kept in world space so it can be changed into both the card back's parent
        // space and the Card rect's space below.
        Vector3 targetPosWld = go.transform.TransformPoint(new Vector3(0f, 320f));
        TransformMerge _from = TransformMerge.From(cardback);
        TransformMerge _to = new TransformMerge
        {
            position = (cardback.localPosition + cardback.parent.InverseTransformPoint(targetPosWld)) / 2f,
            scale = Vector3.one / 0.3f,
            rotation = Quaternion.Euler(90f, -90f, 0f),
        };
        foreach (float rate in SundryTools.Frames(0.3f))
        {
            TransformMerge.Lerp(_from, _to, rate).Apply(cardback);
            yield return null;
        }
        CardView cardView = GenCardView(discard.Dequeue());
        cardView.Show();
        cardView.go.transform.SetAsLastSibling();
        _from = new TransformMerge
        {
            position = recttransformCard.InverseTransformPoint(cardback.position),
            scale = Vector3.one * 0.5f,
            rotation = Quaternion.Euler(-90f, -90f, 0f),
        };
        _to = new TransformMerge
        {
            position = recttransformCard.InverseTransformPoint(targetPosWld),
            scale = Vector3.one,
            rotation = Quaternion.identity,
        };
        // The back goes back to the enemy hand before the next discard starts, so that discard can
        // pop it again.
        cardbackpoperEnemyHand.ReturnInst(cardback);
        if (discard.Count > 0)
        {
            UpdateAttach.Start(DiscardTweenEnemy(discard), null);
        }
        foreach (float rate in SundryTools.Frames(0.3f))
        {
            TransformMerge.Lerp(_from, _to, rate).Apply(cardView.go.transform);
            yield return null;
        }
        foreach (float rate in SundryTools.Frames(0.4f))
        {
            cardView.SetAlpha(1f - rate);
            yield return null;
        }
        RecycleCardView(cardView);
    }

    /// <summary>
    /// For the player's own play, the card must already have a view; it becomes Field state and the
    /// hand closes up around it. The enemy's cards get new views inside PlayCardTweenEnemy.
    /// </summary>
    void PlayCardTween(bool isMine, CardInfo card, FieldView field)
    {
        if (isMine)
        {
            CardView view = cardViewMap[card.id];
            view.state = CardStateType.Field;
            UpdateAttach.Start(PlayCardTweenSelf(view, field), null);
            List<CardView> currHand = GetCurrHand();
            UpdateAttach.Start(TweenCurrHandCard(currHand, currHand.Count + 1), null);
        }
        else
        {
            UpdateAttach.Start(PlayCardTweenEnemy(card, field), null);
        }
    }

    IEnumerator PlayCardTweenSelf(CardView view, FieldView field)
    {
        view.go.transform.SetAsLastSibling();
        // The color rule is applied before Enter, so a dyeing card has already recolored the field
        // when it takes its place.
        CheckColor(view, field);
        TransformMerge _from = TransformMerge.From(view.go.transform);
        // Enter reports the field slot for this card in Card-rect space; the view slides there
        // from its hand position over 0.6s.
        TransformMerge _to = field.Enter(view.card.id, recttransformCard, true);
        foreach (float rate in SundryTools.Frames(0.6f))
        {
            TransformMerge.Lerp(_from, _to, rate).Apply(view.go.transform);
            yield return null;
        }
    }

    IEnumerator PlayCardTweenEnemy(CardInfo info, FieldView field)
    {
        // Enter is called first, both to reserve the slot and to know where the card back should
        // head.
        TransformMerge _final = field.Enter(info.id, recttransformCard, false);
        Transform cardback = cardbackpoperEnemyHand.Pop();
        TransformMerge _from = TransformMerge.From(cardback);
        TransformMerge _middle = new TransformMerge
        {
            position = (cardback.localPosition + cardback.parent.InverseTransformPoint(recttransformCard.TransformPoint(_final.position))) / 2f,
            scale = Vector3.one / 0.6f,
            rotation = Quaternion.Euler(-90f, -90f, 0f),
        };
        foreach (float rate in SundryTools.Frames(0.3f))
        {
            TransformMerge.Lerp(_from, _middle, rate).Apply(cardback);
            yield return null;
        }
        // The real card starts from the back's position at quarter scale and grows into the slot.
        _middle = new TransformMerge
        {
            position = recttransformCard.InverseTransformPoint(cardback.position),
            scale = Vector3.one * 0.25f,
            rotation = Quaternion.Euler(-90f, -90f, 0f),
        };
        cardbackpoperEnemyHand.ReturnInst(cardback);
        CardView view = GenCardView(info);
        view.state = CardStateType.Field;
        view.Show();
        view.go.transform.SetAsLastSibling();
        CheckColor(view, field);
        foreach (float rate in SundryTools.Frames(0.3f))
        {
            TransformMerge.Lerp(_middle, _final, rate).Apply(view.go.transform);
            yield return null;
        }
    }

    /// <summary>
    /// Acts only when the card's color differs from the field's current color: dyeing recolors the
    /// field to the card, discolor recolors the card to the field, and other skills change nothing.
    /// </summary>
    void CheckColor(CardView view, FieldView field)
    {
        CardColor color = (CardColor)view.card.color;
        if (color != field.fieldColor)
        {
            switch (view.card.skill)
            {
                case "dyeing":
                    field.Dyeing(color);
                    break;
                case "discolor":
                    view.Discolor(field.fieldColor);
                    break;
            }
        }
    }

    /// <summary>
    /// Every field gets the set of exploded ids; the loop stops early once boomSet.Count reaches
    /// zero, so later fields are skipped.
    /// </summary>
    void CardBoomTween(int[] cardId)
    {
        HashSet<int> boomSet = new HashSet<int>(cardId);
        foreach (FieldView field in fields)
        {
            field.BoomCard(boomSet);
            if (boomSet.Count == 0)
            {
                break;
            }
        }
        UpdateAttach.Start(BoomingTween(cardId), null);
    }

    /// <summary>
    /// Every id must have a view. Over 0.6s the cards grow from 0.5 to full scale while fading out,
    /// then all of them are recycled.
    /// </summary>
    IEnumerator BoomingTween(int[] cardId)
    {
        List<CardView> viewList = cardId.Select(_id => cardViewMap[_id]).ToList();
        foreach (float rate in SundryTools.Frames(0.6f))
        {
            Vector3 _size = Vector3.one * Mathf.Lerp(0.5f, 1f, rate);
            float _alpha = 1f - rate;
            foreach (CardView view in viewList)
            {
                view.go.transform.localScale = _size;
                view.SetAlpha(_alpha);
            }
            yield return null;
        }
        foreach (int id in cardId)
        {
            RecycleCardView(cardViewMap[id]);
        }
    }

    /// <summary>
    /// The whole hand shrinks to nothing at the Card origin over 0.6s and is recycled; only after
    /// that are the new cards drawn in through DrawCardTween.
    /// </summary>
    IEnumerator MyRehandTween(CardInfo[] _newCard)
    {
        var _tweenList = GetCurrHand().ConvertAll(_view => new
        {
            target = _view,
            from = TransformMerge.From(_view.go.transform),
            to = new TransformMerge
            {
                position = Vector3.zero,
                scale = Vector3.zero,
                rotation = Quaternion.Euler(-90f, 0f, -90f),
            },
        });
        foreach (float rate in SundryTools.Frames(0.6f))
        {
            foreach (var tween in _tweenList)
            {
                TransformMerge.Lerp(tween.from, tween.to, rate).Apply(tween.target.go.transform);
            }
            yield return null;
        }
        foreach (CardView view in _tweenList.Select(_tween => _tween.target))
        {
            // Marked Discard before recycling, so a pooled view no longer counts as a hand card.
            view.state = CardStateType.Discard;
            RecycleCardView(view);
        }
        DrawCardTween(_newCard);
    }

    /// <summary>
    /// A panel that shows one card in detail with a row of action buttons. mustSelect decides
    /// whether tapping the panel's own button, the background, may close it without a choice.
    /// </summary>
    class SelectActionMask : BaseUIGroup
    {
        [BindPath]
        Button buttonSelf;

        [BindPath("Layout", "Action")]
        GameObject gameobjectAction;

        [BindPath("SkillDesc")]
        Text textSkillDesc;

        [BindPath("Layout", "Action", "ActionLayout")]
        ViewListRoot viewlistrootActionLayout;

        [BindPath("Layout", "Detail")]
        CardView cardDetail;

        ViewList<MatchAction, MatchActionButton> actionView;
        bool mustSelect;

        public SelectActionMask(GameObject _go) : base(_go)
        {
            buttonSelf.onClick.AddListener(() =>
            {
                if (!mustSelect)
                {
                    Hide();
                }
            });
            actionView = viewlistrootActionLayout.Build<MatchAction, MatchActionButton>();
        }

        void ShowDetail(CardInfo card, MatchAction[] actions)
        {
            Show();
            cardDetail.SetCard(card);
            // An empty skill string shows no text; otherwise its description comes from the
            // SkillLang table.
            textSkillDesc.text = card.skill.Length > 0 ? DataMap<string, SkillLang>.data[card.skill].desc : string.Empty;
            gameobjectAction.SetActive(actions.Length > 0);
            foreach (MatchAction action in actions)
            {
                // Each action also closes the panel when chosen. ShowMask builds a fresh array
                // each time, so Hide is added once per action object.
                action.action += Hide;
            }
            actionView.Adapt(actions);
        }

        public void ShowMask(CardInfo card, IEnumerable<MatchAction> actions, bool _must = false)
        {
            mustSelect = _must;
            ShowDetail(card, actions.ToArray());
        }
    }

    /// <summary>
    /// One button in the action row; it shows a MatchAction's name and colors and runs its action
    /// when clicked.
    /// </summary>
    class MatchActionButton : BaseUIGroup, IView<MatchAction>
    {
        [BindPath]
        Button buttonSelf;

        [BindPath("OriginColor")]
        Image imageOriginColor;

        [BindPath("Text")]
        Text textText;

        MatchAction currAction;

        public MatchActionButton(GameObject _go) : base(_go)
        {
            buttonSelf.onClick.AddListener(() =>
            {
                if (currAction != null)
                {
                    currAction.action();
                }
            });
        }

        public void SetData(MatchAction _data)
        {
            currAction = _data;
            textText.text = currAction.name;
            buttonSelf.targetGraphic.color = currAction.color;
            // A clear originColor, the default, hides the second color mark.
            imageOriginColor.color = currAction.originColor;
        }
    }

    /// <summary>
    /// One choice in the panel: its label, what it does, its main color, and an optional second
    /// color that stays clear when unused.
    /// </summary>
    class MatchAction
    {
        public string name;
        public Action action;
        public Color color;
        public Color originColor = Color.clear;
    }
}
