/// <summary>
/// @FileName:   ModeASlot.cs
/// @CreateTime: 2014-09-24 17:21
/// </summary>
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Fills one challenge-stage row from a stage record and a school name, and picks one of three
/// layouts by comparing the stage GUID with Character.ins.schoolLv. SetData stores both values and
/// calls UpdateUI at once. UpdateUI writes the labels, lets Star switch the star icons on or off,
/// and then sets the boss portrait, buttons and visible groups by branch: the stage one above the
/// level is the next challenge, stages at or below it are cleared and show a daily stone, and
/// higher stages are locked. StoneColor turns the stone sprite name into a tint for the stone
/// background.
/// </summary>
public class ModeASlot : MonoBehaviour
{
    private Model.DBF.ChallengeStageLib _data;
    private string _schoolName = string.Empty;

    [SerializeField]
    private UILabel _lbChallengeName;
    [SerializeField]
    private UILabel _lbChallengeScore;
    [SerializeField]
    private UILabel _lbChallengeCost;
    [SerializeField]
    private UIGrid _gridStar;

    [SerializeField]
    private UISprite _uiSchool;
    [SerializeField]
    private UISprite _uiNpc;
    [SerializeField]
    private UISprite _uiStone;
    [SerializeField]
    private UISprite _uiStoneBG;

    [SerializeField]
    private GameObject _goStonePrompt;
    [SerializeField]
    private UILabel _lbKickCount;

    [SerializeField]
    private GameObject _goMode1;
    [SerializeField]
    private GameObject _goMode2;
    [SerializeField]
    private GameObject _goKick;
    [SerializeField]
    private GameObject _goLock;

    [SerializeField]
    private UISprite _uiRight;
    [SerializeField]
    private UIButton _btnRight;
    [SerializeField]
    private UIButton _btnLeft;

    /// <summary>
    /// SetData has to run before anything is drawn, because UpdateUI reads _data and its lookups
    /// directly.
    /// </summary>
    public void SetData(Model.DBF.ChallengeStageLib data, string schoolName)
    {
        _data = data;
        _schoolName = schoolName;
        UpdateUI();
    }

    private void UpdateUI()
    {
        _lbChallengeName.text = _schoolName;
        _uiSchool.spriteName = _data.Act;
        _lbChallengeScore.text = _data.Score.ToString();
        _lbChallengeCost.text = _data.RequireItem.Value.ToString();

        Star(_gridStar);

        // With schoolLv 3, the stage with GUID 4 takes this branch. It shows its own BOSS
        // portrait, the kick counter and the lock, and only the right button is enabled.
        if (_data.GUID == Character.ins.schoolLv + 1)
        {
            var npcData = DBFManager.challengeNpcLib.Data(_data.BOSS) as Model.DBF.ChallengeNpcLib;
            var snatchData = DBFManager.snatchStageLib.Data(npcData.NpcID) as Model.DBF.SnatchStageLib;
            _uiNpc.spriteName = snatchData.GetNpcHeadAct(0);
            _uiRight.spriteName = "Task_Right";
			_btnRight.normalSprite = "Task_Right";
            // Shows the count over UpgradeTimes, for example "2/5".
            _lbKickCount.text = Character.ins.schoolChallengeCount + "/" + _data.UpgradeTimes;
			_btnRight.isEnabled = true;
            _btnLeft.isEnabled = false;

            NGUITools.SetActiveSelf(_goMode1, false);
            NGUITools.SetActiveSelf(_goMode2, false);
            NGUITools.SetActiveSelf(_goKick, true);
            NGUITools.SetActiveSelf(_goLock, true);
        }
        else if (_data.GUID <= Character.ins.schoolLv)
        {
            // everyDayNpcs is read at GUID - 1, so it needs at least schoolLv entries. When the
            // level is higher than the array length, RandEveryDayStone is called first, before the
            // array is read.
            if (Character.ins.schoolLv > Character.ins.everyDayNpcs.Length)
                Character.ins.RandEveryDayStone();

            var npcData = DBFManager.challengeNpcLib.Data(Character.ins.everyDayNpcs[_data.GUID - 1]) as Model.DBF.ChallengeNpcLib;
            var snatchData = DBFManager.snatchStageLib.Data(npcData.NpcID) as Model.DBF.SnatchStageLib;
            _uiNpc.spriteName = snatchData.GetNpcHeadAct(0);

            var item = DBFManager.itemObjLib.Data(npcData.ItemID) as Model.DBF.ItemBaseData;

            // The second '/'-separated part of the item's Act is used as the stone sprite name.
            // The same name picks the background tint and the right button sprites below.
            string stoneName = item.Act.Split(new char[] { '/' })[1];
            _uiStone.spriteName = stoneName;
            _uiStoneBG.color = StoneColor(stoneName);

            // The stone name is added to the base sprite name, so a stone named "3" gives
            // "Task_Right3".
            _uiRight.spriteName = "Task_Right" + stoneName;
			_btnRight.normalSprite = "Task_Right" + stoneName;

            // The prompt is shown only when Character.CheckDelItem for one of the daily NPC's item
            // returns false.
            NGUITools.SetActiveSelf(_goStonePrompt, !Character.CheckDelItem(npcData.ItemID, 1)
                );

			_btnRight.isEnabled = true;
            _btnLeft.isEnabled = true;

            NGUITools.SetActiveSelf(_uiStone.gameObject, true);
            NGUITools.SetActiveSelf(_goMode1, true);
            NGUITools.SetActiveSelf(_goMode2, true);
            NGUITools.SetActiveSelf(_goKick, false);
            NGUITools.SetActiveSelf(_goLock, false);
        }
        else
        {
            var npcData = DBFManager.challengeNpcLib.Data(_data.BOSS) as Model.DBF.ChallengeNpcLib;
            var snatchData = DBFManager.snatchStageLib.Data(npcData.NpcID) as Model.DBF.SnatchStageLib;
            _uiNpc.spriteName = snatchData.GetNpcHeadAct(0);
            _uiRight.spriteName = "Task_Right";
			_btnRight.normalSprite = "Task_Right";

            _btnRight.isEnabled = false;
            _btnLeft.isEnabled = false;

            NGUITools.SetActiveSelf(_uiStone.gameObject, false);
            NGUITools.SetActiveSelf(_goMode1, true);
            NGUITools.SetActiveSelf(_goMode2, true);
            NGUITools.SetActiveSelf(_goKick, false);
            NGUITools.SetActiveSelf(_goLock, true);
        }
		// The scale is set after MakePixelPerfect, so the portrait always ends at 0.76 of the
		// sprite's native size. The two-argument Vector3 sets z to 0.
		_uiNpc.MakePixelPerfect();
		_uiNpc.transform.localScale=new Vector3(0.76f,0.76f);
    }

    /// <summary>
    /// Names "1" to "6" each get a half-transparent tint. Any other name falls to default and
    /// returns an all-zero Color, which is fully transparent.
    /// </summary>
    private Color StoneColor(string stoneName)
    {
        Color color = new Color();

        switch (stoneName)
        {
            case "1":
                color = new Color(132f / 255, 43f / 255, 34f / 255, 0.5f);
                return color;
            case "2":
                color = new Color(175f / 255, 95f / 255, 35f / 255, 0.5f);
                return color;
            case "3":
                color = new Color(185f / 255, 160f / 255, 0f, 0.5f);
                return color;
            case "4":
                color = new Color(42f / 255, 113f / 255, 95f / 255, 0.5f);
                return color;
            case "5":
                color = new Color(56f / 255, 65f / 255, 145f / 255, 0.5f);
                return color;
            case "6":
                color = new Color(110f / 255, 67f / 255, 141f / 255, 0.5f);
                return color;
            default:
                return color;
        }
    }

    /// <summary>
    /// Shows the first _data.Star children of the grid and hides the rest. For example, Star 2 with
    /// three children shows two. A value of zero or less hides them all, and nothing changes if the
    /// grid or the data is missing.
    /// </summary>
    private void Star(UIGrid starGrid)
    {
        if (null == starGrid || null == _data)
        {
            return;
        }

        List<Transform> list = starGrid.GetChildList();
        int count = _data.Star;

        for (int i = 0; i < list.Count; ++i)
        {
            NGUITools.SetActiveSelf(list[i].gameObject, (i < count));
        }
    }
}
