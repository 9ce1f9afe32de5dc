/*
 * A paged leaderboard. Prev and Next show the BlockScreen and ask RankMgr for a neighbouring page
 * index. The reply arrives through onGetRank and goes to ShowRank, which stores the page and
 * refreshes the label, the arrow buttons and the rows. ShowRank then releases the BlockScreen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RankWindow : BaseWindow
{
    [BindPath("Rank")]
    ViewListRoot viewlistrootRank;
    [BindPath("Page")]
    Text textPage;
    [BindPath("Prev")]
    Button buttonPrev;
    [BindPath("Next")]
    Button buttonNext;
    [BindPath("Back")]
    Button buttonBack;

    /// <summary>
    /// This is the last page received, and the arrow buttons compute their target from its page
    /// index.
    /// </summary>
    RankMgr.RankPage pageInfo;

    ViewList<PlayerRankInfo, RankGroup> rankList;

    public static RankWindow sington { get { return Sington<RankWindow>.instance; } }
    protected override bool isStageWindow { get { return true; } }

    public RankWindow()
    {
        buttonPrev.onClick.AddListener(() => { RequirePage(pageInfo.page - 1); });
        buttonNext.onClick.AddListener(() => { RequirePage(pageInfo.page + 1); });
        buttonBack.onClick.AddListener(Hide);

        rankList = viewlistrootRank.Build<PlayerRankInfo, RankGroup>();
    }

    protected override IEnumerable<BindSession> RelativeValues()
    {
        yield return BindSession.Create<RankMgr.RankPage>(RankMgr.sington.onGetRank, ShowRank);
    }

    public void ShowRank(RankMgr.RankPage _info)
    {
        pageInfo = _info;
        // Pages are zero-based, so page 0 of a totalPage of 3 reads "1/3".
        textPage.text = $"{pageInfo.page + 1}/{pageInfo.totalPage}";
        buttonPrev.gameObject.SetActive(pageInfo.page > 0);
        // On page 2 of 3, 2 + 1 < 3 is false, so Next hides on the last page; Prev hides only on
        // page 0.
        buttonNext.gameObject.SetActive(pageInfo.page + 1 < pageInfo.totalPage);
        rankList.Adapt(pageInfo.players);
        BlockScreen.sington.Hide();
    }

    void RequirePage(int page)
    {
        BlockScreen.sington.Show();
        RankMgr.sington.Require(page);
    }

    protected override void Escape()
    {
        Hide();
    }

    class RankGroup : BaseUIGroup, IView<PlayerRankInfo>
    {
        [BindPath("Rank")]
        Text textRank;
        [BindPath("Name")]
        Text textName;
        [BindPath("Level")]
        Text textLevel;
        [BindPath("Star")]
        RectTransform recttransformStar;

        public RankGroup(GameObject _go) : base(_go) { }

        public void SetData(PlayerRankInfo _data)
        {
            // The rank is shown with a trailing dot, for example "4.".
            textRank.text = $"{_data.rank}.";
            textName.text = _data.name;
            textLevel.text = $"{_data.level}级";
            // The first star children light up in order: star = 3 with five children shows three
            // and hides two. Stars beyond the child count are not shown.
            for(int index = 0; index<recttransformStar.childCount; index++)
            {
                recttransformStar.GetChild(index).gameObject.SetActive(index < _data.star);
            }
        }
    }
}

/// <summary>
/// Row views implement this to take one data item each; RankGroup, ButtonGroup, SelectCard and
/// SkillGroup do.
/// </summary>
public interface IView<TData>
{
    void SetData(TData _data);
}
