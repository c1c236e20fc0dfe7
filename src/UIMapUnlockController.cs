/*
 * Caches one dialog instance from UIManager on first access, fills two reward labels when opened,
 * and on confirm grants the rewards before animating out; closing itself happens later, in
 * OnTweenEnd.
 */
using UnityEngine;
using UIFrameWork;
using Model.DBF;

public class UIMapUnlockController : UIController 
{
    [SerializeField]
    private UILabel _lbCoin;
    [SerializeField]
    private UILabel _lbGold;

    private static UIMapUnlockController _instance = null;
    public static UIMapUnlockController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = UIManager.instance.GetUI<UIMapUnlockController>();
            }

            return _instance;
        }
    }

    override public void Open(params object[] values)
    {
        base.Open();

        UpdateUI();
        SoundManager.instance.PlayEventSound(SoundManager.SOUND_TYPE.LABYRINTH_GATE_CLOSE);
    }

    override public void Close()
    {
        base.Close();
    }

    private void UpdateUI()
    {
        // If the level cannot rise, the dialog closes at once and the labels are never filled.
        if(!Character.ins.CheckSchoolLvUp())
        {
            Close();
            return;
        }

        ChallengeStageLib cslib = DBFManager.challengeStageLib.Data(Character.ins.schoolLv+1) as ChallengeStageLib;
        if(cslib != null)
        {
            // Entry 0 feeds the coin label and entry 1 the gold label, but OnBtnClick grants every
            // entry.
            _lbCoin.text = cslib.UpgradeRwd[0].Value.ToString();
            _lbGold.text = cslib.UpgradeRwd[1].Value.ToString();
        }
    }

    public void OnBtnClick()
    {
        SoundManager.instance.PlayEventSound(SoundManager.SOUND_TYPE.BTN_CLICK);

        // The level must rise before the lookup below, so that it reads the row UpdateUI showed:
        // at level 3, row 4 is shown, and after SchoolLvUp, Data(4) is granted.
        Character.ins.SchoolLvUp();

        ChallengeStageLib cslib = DBFManager.challengeStageLib.Data(Character.ins.schoolLv) as ChallengeStageLib;
        if(cslib != null)
        {
            int itemid = -1;
            int itemvalue = 0;
            for(int i=0; i<cslib.UpgradeRwd.Length; i++)
            {
                itemid = cslib.UpgradeRwd[i].ItemID;
                itemvalue = cslib.UpgradeRwd[i].Value;
                Character.GiveItem(itemid, itemvalue);
            }
        }

        if(UIGateSelectController.instance.isActiveAndEnabled)
        {
            UIGateSelectController.instance.UpdateUI();
        }

        // The dialog stays open here.
        UIButton.current.GetComponent<UIPlayAnimation>().Play(true, false);
    }

    public void OnTweenEnd()
    {
        Close();
    }
}
