/*
 * Edits the player's skill loadout. ShowSkills fills one SkillGroup per skill and sums the counts
 * of unlocked skills into totalCount. Each row's Add and Remove change the row's own count and the
 * window's totalCount together, bounded by the row's maxCount and by SkillMgr.maxSkillCount.
 * Hiding the window saves every shown row with a count above zero, with the BlockScreen up until
 * the save callback. Locked rows show an unlock hint instead, and only level-0 ones react to
 * clicks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SkillWindow : BaseWindow
{
    [BindPath("Rect", "Viewport", "Skill")]
    ViewListRoot viewlistrootSkill;
    [BindPath("Count")]
    Text textCount;
    [BindPath("OK")]
    Button buttonOK;

    ViewList<SkillMgr.SkillInfo, SkillGroup> skillList;

    public static SkillWindow sington { get { return Sington<SkillWindow>.instance; } }
    protected override bool isStageWindow { get { return true; } }

    public SkillWindow()
    {
        skillList = viewlistrootSkill.Build<SkillMgr.SkillInfo, SkillGroup>();
        buttonOK.onClick.AddListener(Hide);
    }

    int _totalCount;
    public int totalCount
    {
        get { return _totalCount; }
        set
        {
            _totalCount = value;
            // maxSkillCount is the deck limit also enforced in SkillGroup.Add.
            textCount.text = $"{_totalCount}/{SkillMgr.maxSkillCount}";
        }
    }

    public void ShowSkills(IEnumerable<SkillMgr.SkillInfo> skills)
    {
        Show();
        skillList.Adapt(skills);
        // A negative lockLevel marks an unlocked skill. Unlocked counts 2 and 1 plus a locked
        // count of 3 give 3, because locked skills are left out.
        totalCount = skills.Where(_skill => _skill.lockLevel < 0).Sum(_skill => _skill.count);
        // Viewing the skills clears the "hasNewSkill" flag.
        PlayerPrefs.SetInt("hasNewSkill", 0);
    }

    public override void Hide()
    {
        base.Hide();
        BlockScreen.sington.Show();
        // Every close, by OK or Escape, saves. Locked rows keep currCount at 0, so the count
        // filter drops them.
        SkillMgr.sington.Save(skillList.shown.Select(_view => _view.skill).Where(_skill => _skill.count > 0), BlockScreen.sington.Hide);
    }

    protected override void Escape()
    {
        Hide();
    }
}

public class SkillGroup : BaseUIGroup, IView<SkillMgr.SkillInfo>
{
    [BindPath("Normal")]
    GameObject gameobjectNormal;
    [BindPath("Lock")]
    GameObject gameobjectLock;
    [BindPath("Normal", "NameBorder", "Name")]
    Text textName;
    [BindPath("Normal", "Desc")]
    Text textDesc;
    [BindPath("Normal", "Count")]
    Text textCount;
    [BindPath("Normal", "Add")]
    Button buttonAdd;
    [BindPath("Normal", "Remove")]
    Button buttonRemove;
    [BindPath("Lock", "Lock")]
    Text textLock;
    [BindPath()]
    Button buttonSelf;

    bool clickToBuy;
    int currCount;
    int maxCount;
    SkillLang lang;

    public SkillGroup(GameObject _go) : base(_go)
    {
        buttonAdd.onClick.AddListener(Add);
        buttonRemove.onClick.AddListener(Remove);
        buttonSelf.onClick.AddListener(BuySkill);
    }

    public void SetData(SkillMgr.SkillInfo _data)
    {
        // A lockLevel of 0 or more means locked. Level 0 is offered for unlock; a higher level
        // shows the level it unlocks at.
        bool isLock = _data.lockLevel >= 0;
        gameobjectLock.SetActive(isLock);
        gameobjectNormal.SetActive(!isLock);
        
        // The skill's name must have an entry in the SkillLang table.
        this.lang = DataMap<string, SkillLang>.data[_data.name];
        // Rows are reused, so the buy flag and the count are reset before the new data is applied.
        clickToBuy = false;
        currCount = 0;

        if (isLock)
            SetLockView(_data.lockLevel);
        else
        {
            SetSkillView();
            currCount = _data.count;
            maxCount = _data.maxCount;
            RefreshCount();
        }
    }

    void BuySkill()
    {
        // Only level-0 locked rows respond, and for now they show a one-button "coming soon"
        // popup.
        if (!clickToBuy)
            return;
        PopWindow.Adapt($"即将推出。").Push("好").Confirm();
    }


    void SetLockView(int level)
    {
        if (level == 0)
        {
            textLock.text = $"<color=#D2FF04>解锁「{lang.showName}」技能</color>";
            clickToBuy = true;
        }
        else
        {
            textLock.text = $"等级{level}解锁";
        }
    }

    void SetSkillView()
    {
        textName.text = lang.showName;
        // Four full-width spaces indent the first line of the description.
        textDesc.text = "　　　　" + lang.desc;
    }

    void Add()
    {
        // The row's own limit is checked first, then the deck-wide total.
        if (currCount >= maxCount)
            return;
        if (SkillWindow.sington.totalCount >= SkillMgr.maxSkillCount)
            return;
        currCount++;
        RefreshCount();
        // The totalCount setter also refreshes the window's counter label.
        SkillWindow.sington.totalCount++;
    }

    void Remove()
    {
        // The count never drops below zero, so totalCount cannot be decremented for a row that
        // adds nothing.
        if (currCount == 0)
            return;
        currCount--;
        RefreshCount();
        SkillWindow.sington.totalCount--;
    }

    void RefreshCount()
    {
        textCount.text = $"{currCount}/{maxCount}";
    }

    public SkillSetting skill
    {
        get
        {
            // This uses the language entry's nameId, not the display name, together with the count
            // as edited, which is what Save receives.
            return new SkillSetting() { name = lang.nameId, count = currCount };
        }
    }
}
