/*
 * A window for playing a friend by room code, with three pages: join, host and prepare.
 * SwitchState keeps exactly one page active. Each button shows the BlockScreen and sends a request
 * to FriendMatchMgr. The replies arrive through the events bound in RelativeValues; their handlers
 * switch the page and hide the BlockScreen. isHost records which side of the room this player is
 * on. It decides the prepare-page texts, what Home does and how a guest leaving is handled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MatchCodeWindow : BaseWindow
{
    [BindPath("Code")]
    InputField inputfieldCode;
    [BindPath("JoinRoom", "Join")]
    Button buttonJoin;
    [BindPath("JoinRoom", "Invite")]
    Button buttonInvite;
    [BindPath("HostRoom", "Cancel")]
    Button buttonCancel;
    [BindPath("Prepare", "Opponent")]
    Text textOpponent;
    [BindPath("Prepare", "NotYou")]
    Button buttonNotYou;
    [BindPath("Prepare", "Start")]
    Button buttonStart;
    [BindPath("JoinRoom")]
    GameObject gameobjectJoinRoom;
    [BindPath("HostRoom")]
    GameObject gameobjectHostRoom;
    [BindPath("Prepare")]
    GameObject gameobjectPrepare;
    [BindPath("Home")]
    Button buttonHome;

    /// <summary>
    /// Kept in the same order as the pages; SwitchState activates exactly one entry and deactivates
    /// the rest.
    /// </summary>
    GameObject[] statePages;

    /// <summary>
    /// Set only by SetAsHost and SetAsGuest; it is read by Home, by the guest-leave handler and by
    /// SetRoomAlready.
    /// </summary>
    bool isHost;

    public static MatchCodeWindow sington { get { return Sington<MatchCodeWindow>.instance; } }
    protected override bool isStageWindow { get { return true; } }

    public MatchCodeWindow()
    {
        buttonJoin.onClick.AddListener(() => {
            // Only a code that exactly fills the field's character limit is sent; anything shorter
            // is rejected locally without a request.
            if(inputfieldCode.text.Length != inputfieldCode.characterLimit)
            {
                EmergeMessage.Emerge("请输入正确的房间代码");
                return;
            }
            // The BlockScreen stays up until a reply handler such as Already or RoomNoFound hides
            // it.
            BlockScreen.sington.Show();
            FriendMatchMgr.sington.QueryJoinRoom(inputfieldCode.text);
        });
        buttonInvite.onClick.AddListener(() => {
            BlockScreen.sington.Show();
            FriendMatchMgr.sington.QueryStartHost();
        });
        buttonCancel.onClick.AddListener(() => {
            BlockScreen.sington.Show();
            // The window returns to the join page only after the server confirms through the
            // callback, so a failed cancel leaves the host page in place.
            FriendMatchMgr.sington.QueryEndHost(() => { SetAsGuest(); BlockScreen.sington.Hide(); });
        });
        buttonNotYou.onClick.AddListener(() => {
            BlockScreen.sington.Show();
            FriendMatchMgr.sington.QueryNotYou();
        });
        buttonStart.onClick.AddListener(() => {
            BlockScreen.sington.Show();
            FriendMatchMgr.sington.QueryStartMatch();
        });
        buttonHome.onClick.AddListener(() => {
            // A host has to close the room on the server before the window hides; a guest has no
            // room to close.
            if(isHost)
            {
                BlockScreen.sington.Show();
                FriendMatchMgr.sington.QueryEndHost(() => { Hide(); BlockScreen.sington.Hide(); });
            }
            else
                Hide();
        });

        statePages = new GameObject[] { gameobjectJoinRoom, gameobjectHostRoom, gameobjectPrepare };
    }

    protected override IEnumerable<BindSession> RelativeValues()
    {
        yield return BindSession.Create<FriendMatchMgr.Already>(FriendMatchMgr.sington.onAlready, SetRoomAlready);
        // The code comes from the server and goes into the now read-only field, so the host can
        // read it out to a friend.
        yield return BindSession.Create<FriendMatchMgr.Hosting>(FriendMatchMgr.sington.hostSuccess, _msg => {
            inputfieldCode.text = _msg.roomCode;
            SetAsHost();
        });
        // A host goes back to the hosting page to wait for another guest. A guest is sent back to
        // an empty join page.
        yield return BindSession.Create<FriendMatchMgr.LeaveRoom>(FriendMatchMgr.sington.onGuestLeave, _msg => {
            if (isHost)
            {
                EmergeMessage.Emerge("对手已离开房间");
                SetAsHost();
            }
            else
            {
                EmergeMessage.Emerge("你已离开了房间");
                SetAsGuest();
                BlockScreen.sington.Hide();
            }
        });
        yield return BindSession.Create<FriendMatchMgr.RoomNoFound>(FriendMatchMgr.sington.onRoomNoFound, _msg => { EmergeMessage.Emerge("房间不存在"); BlockScreen.sington.Hide(); });
        yield return BindSession.Create<MatchMgr.StartMatch>(MatchMgr.sington.onStartMatch, _msg =>
        {
            // The opponent's name is passed to MatchWindow, which takes over from here.
            MatchWindow.sington.StartMatch(_msg.enemyName);
            BlockScreen.sington.Hide();
        });
    }

    public override void Show()
    {
        base.Show();
        // Every opening starts on the join page, so no room state from an earlier visit is shown.
        SetAsGuest();
    }

    void SwitchState(GameObject _state)
    {
        foreach (var state in statePages)
            state.SetActive(state==_state);
        // The code can only be typed on the join page; elsewhere it only displays the room code.
        inputfieldCode.readOnly = _state != gameobjectJoinRoom;
        // Home is hidden while preparing, so leaving from that page goes through the NotYou
        // button.
        buttonHome.gameObject.SetActive(_state != gameobjectPrepare);
    }

    void SetAsGuest()
    {
        isHost = false;
        SwitchState(gameobjectJoinRoom);
        // This also wipes a room code shown while hosting.
        inputfieldCode.text = string.Empty;
    }

    void SetAsHost()
    {
        isHost = true;
        SwitchState(gameobjectHostRoom);
        // This ends both the Invite request and the guest-left case, so it releases the
        // BlockScreen for both.
        BlockScreen.sington.Hide();
    }

    void SetRoomAlready(FriendMatchMgr.Already info)
    {
        SwitchState(gameobjectPrepare);
        // The wording depends on the role, and the NotYou button reads "kick" for a host and
        // "leave" for a guest. Only the host gets Start.
        textOpponent.text = isHost ? $"{info.opponentName}已进入房间" : $"已进入{info.opponentName}的房间";
        buttonNotYou.GetComponentInChildren<Text>().text = isHost ? "踢出" : "离开";
        buttonStart.gameObject.SetActive(isHost);
        BlockScreen.sington.Hide();
    }
}
