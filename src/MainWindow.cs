/*
 * Runs the main menu stage window: it binds UI fields, wires button handlers in the constructor,
 * and reacts to manager events through RelativeValues. The skill and ranked-match buttons show
 * BlockScreen before their request, and the bind session for the matching result event hides it
 * again. Music mute and volume change Launch.bgm directly and are saved to PlayerPrefs. Show
 * refreshes the name, level, stars and new-skill marker each time the window opens.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

public class MainWindow : BaseWindow
{
    [BindPath("Name")]
    private Text textName;
    [BindPath("Level")]
    private Text textLevel;
    [BindPath("Stars")]
    private ViewListRoot viewlistrootStars;
    [BindPath("Mover","RankMatch")]
    private Button buttonRankMatch;
    [BindPath("Mover","FriendMatch")]
    private Button buttonFriendMatch;
    [BindPath("Mover","SetSkill")]
    private Button buttonSetSkill;
    [BindPath("Mover","SeeRank")]
    private Button buttonSeeRank;
    [BindPath("Mover","SetSkill","NewSkill")]
    private GameObject gameobjectNewSkill;
    [BindPath("Rename")]
    private Button buttonRename;
    [BindPath("Mover","BGM")]
    private Button buttonBGM;
    [BindPath("Mover","BGM","ActiveBGM")]
    private GameObject gameobjectActiveBGM;
    [BindPath("Mover","Volume")]
    private Slider sliderVolume;
    [BindPath("Mover","Guide")]
    private Button buttonGuide;
    [BindPath("Mover","Account")]
    private Button buttonAccount;

    private ViewList< bool, RankStar > starList;

    public MainWindow()
    {
        // Each bool in starList drives one RankStar: true shows that star as earned.
        this.starList = viewlistrootStars.Build< bool, RankStar >();

        buttonSetSkill.onClick.AddListener( () =>{
            BlockScreen.sington.Show();
            SkillMgr.sington.Require();
        } );
        buttonSeeRank.onClick.AddListener( () =>{
            BlockScreen.sington.Show();
            RankMgr.sington.Require(0);
        } );
        buttonRankMatch.onClick.AddListener( () =>{
            BlockScreen.sington.Show();
            MatchMgr.sington.QueryFindMatch();
        } );
        buttonFriendMatch.onClick.AddListener( () =>{
            MatchCodeWindow.sington.Show();
        } );

        AudioSource _bgm = Launch.bgm;
        // The indicator is visible while music is audible, so it starts as the inverse of the
        // current mute flag.
        gameobjectActiveBGM.SetActive( !_bgm.mute );
        buttonBGM.onClick.AddListener( () => {
            // Flips mute and keeps the new value, which sets the indicator and is saved as 1 for
            // muted and 0 for audible.
            bool _mute = _bgm.mute = !_bgm.mute;
            gameobjectActiveBGM.SetActive( !_mute );
            PlayerPrefs.SetInt( "muteBGM", _mute ? 1 : 0 );
        } );

        // The slider is set before its listener is added, so this assignment does not write the
        // volume to PlayerPrefs.
        sliderVolume.value = _bgm.volume;
        sliderVolume.onValueChanged.AddListener( ( _val ) =>{
            _bgm.volume = _val;
            PlayerPrefs.SetFloat( "Volume", _val );
        } );

        buttonRename.onClick.AddListener( () => {
            RenameWindow.sington.ShowEditName( textName.text );
        } );
        buttonGuide.onClick.AddListener( () =>{
            GuideWindow.sington.Show();
        } );

        buttonAccount.onClick.AddListener( () => {
            PopWindow.Adapt( "即将推出。" ).Push( "好", null ).Confirm();
        } );
    }
    public static MainWindow sington {
        get {
            return Sington< MainWindow >.instance;
        }
    }
    protected override bool isStageWindow
    {
        get {
            return true;
        }
    }
    protected override IEnumerable< BindSession > RelativeValues()
    {
        // Each session pairs a manager event with its handler; the skill result opens the skill
        // list and clears the block shown by buttonSetSkill.
        yield return BindSession.Create< IEnumerable< SkillMgr.SkillInfo > >( SkillMgr.sington.openSetSkill, ( _info ) =>{
            SkillWindow.sington.ShowSkills( _info );
            BlockScreen.sington.Hide();
        } );
        // The rank result opens the rank window without hiding BlockScreen.
        yield return BindSession.Create< RankMgr.RankPage >( RankMgr.sington.onGetRank, ( _info ) =>{
            RankWindow.sington.Show();
            RankWindow.sington.ShowRank( _info );
        } );
        yield return BindSession.Create< MatchMgr.StartMatch >( MatchMgr.sington.onStartMatch, ( _info ) =>{
            MatchWindow.sington.StartMatch( _info.enemyName );
            BlockScreen.sington.Hide();
        } );
        yield return BindSession.Create< string >( PlayerInfoMgr.sington.onRenamed, ( _name ) =>{
            textName.text = _name;
        } );
    }
    private PlayerInfoMgr.Data player {
        get {
            return PlayerInfoMgr.sington.playerData;
        }
    }
    public override void Show()
    {
        base.Show();
        textName.text = player.name;
        AdaptLevel();

        gameobjectNewSkill.SetActive( PlayerPrefs.GetInt( "hasNewSkill", 0 ) > 0 );
    }
    /// <summary>
    /// Async void, so Show returns before a level-up delay ends and the level text updates
    /// afterwards.
    /// </summary>
    private async void AdaptLevel()
    {
        if ( PlayerInfoMgr.sington.levelUp )
        {
            // On level-up, every currently shown star is filled first, then redrawn for the new
            // level after one second.
            starList.Adapt( starList.shown.Select( _star => true ) );

            // Only at exactly level 15 does this notice appear, before the delay.
            if ( player.level == 15 )
            {
                PopWindow.Adapt( string.Format( "从这个等级开始，在匹配对战中落败将会失去所有的{0}，但等级不会降低。", Config.starText ) )
                    .Push( "知道了", null )
                    .Confirm();
            }
            await Task.Delay( 1000 );
        }

        textLevel.text = string.Format( "等级{0}", player.level );
        // One bool per possible star, true while below the earned count; maxStar 5 and star 2 give
        // true, true, false, false, false.
        starList.Adapt( Enumerable.Range( 0, player.maxStar ).Select( ( int i ) =>{
            return i < player.star;
        } ) );
    }
    protected override void Escape()
    {
        // Application.Quit runs only from the first button; the second just closes the popup.
        PopWindow.Adapt( "退出游戏？" ).Push( "确定", Application.Quit ).Push( "取消", null ).Confirm();
    }
}
