/*
 * The player's card: name, level, school, battle record and win rate, and the battle sentences.
 * The record is reset for the config's price (SendResetStageRecord, then ResetWinRate), the edited
 * sentences are saved with SendSentence, and the school button opens UISchoolController (its
 * change reply reopens this screen).
 */
using UnityEngine;
using Model.DBF;
using BelsaLix;

/// <summary>
/// Fills the card's labels from Character.ins on each open and answers its buttons. The reset price
/// comes from config row 1, and the reset is sent only once the price check passes; the local
/// record and items change only in ResetWinRate. Sentence inputs and Character.ins.sentences are
/// matched by index, up to the shorter of the two.
/// </summary>
public class UIPlayerInfoController : UIFrameWork.UIController
{
    static UIPlayerInfoController _instance = null;
    /// <summary>
    /// Looked up from UIManager on first use and cached; while the screen is unregistered the
    /// lookup gives null and is tried again on the next access.
    /// </summary>
    public static UIPlayerInfoController instance
    {
        get
        {
            if (_instance == null)
                _instance = UIManager.instance.GetUI<UIPlayerInfoController>();

            return _instance;
        }
    }

    [SerializeField]
    UILabel _lbName;
    [SerializeField]
    UILabel _lbLv;
    [SerializeField]
    UILabel _lbSchool;
    [SerializeField]
    UILabel _lbTotalRound;
    [SerializeField]
    UILabel _lbWinRound;
    [SerializeField]
    UILabel _lbWinRate;
    [SerializeField]
    UILabel _lbResetVal;
    [SerializeField]
    UIInput[] _inputSentences = new UIInput[0];

    public override void Open(params object[] values)
    {
        base.Open();
        UpdateUI();
    }

    public override void Close()
    {
        base.Close();
    }

    void UpdateUI()
    {
        _lbName.text = Character.ins.playName;
        _lbLv.text = Character.ins.lv.ToString();
        _lbSchool.text = Character.ins.schoolName;
        _lbTotalRound.text = Character.ins.totalRound.ToString();
        _lbWinRound.text = Character.ins.winRound.ToString();
        // Zero rounds shows 0% and avoids dividing by zero; otherwise the rate is rounded, e.g. 7
        // wins of 9 rounds gives 700 / 9 = 77.8, shown as 78%.
        int rate = Character.ins.totalRound > 0 ? Mathf.RoundToInt(Character.ins.winRound * 100f / Character.ins.totalRound) : 0;
        _lbWinRate.text = rate + "%";

        ConfigLib config = DBFManager.configLib.Data(1) as ConfigLib;
        _lbResetVal.text = config.ResetRecord.Value.ToString();

        for (int i = 0; i < _inputSentences.Length && i < Character.ins.sentences.Length; i++)
            _inputSentences[i].value = Character.ins.sentences[i];
    }

    public void OnBtnClick()
    {
        SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton, true);
        switch (UIButton.current.name)
        {
            case "btnReset":
                ConfigLib config = DBFManager.configLib.Data(1) as ConfigLib;
                // An ItemID of zero or less means the reset costs nothing and skips the check;
                // otherwise a failed check opens the cash flow dialog with the item's name and the
                // price, and nothing is sent.
                if (config.ResetRecord.ItemID > 0 && !Character.CheckDelItem(config.ResetRecord.ItemID, config.ResetRecord.Value))
                {
                    ItemBaseData item = DBFManager.itemObjLib.Data(config.ResetRecord.ItemID) as ItemBaseData;
                    UICashFlowDialogController.instance.OpenTween(string.Format(StrUtil.instance.Get(100001), item.Name), 0, config.ResetRecord.Value);
                    return;
                }
                NetworkLib.instance.SendResetStageRecord(Character.ins.uid);
                break;
            case "btnSentence":
                for (int i = 0; i < _inputSentences.Length && i < Character.ins.sentences.Length; i++)
                    Character.ins.sentences[i] = _inputSentences[i].value;
                NetworkLib.instance.SendSentence(Character.ins.uid, Character.ins.sentences);
                break;
            case "btnSchool":
                Close();
                UISchoolController.instance.OpenTween();
                break;
            case "btnClose":
                Close();
                break;
        }
    }

    /// <summary>
    /// The server reset the record: the price is paid and the record starts again from zero.
    /// </summary>
    public void ResetWinRate()
    {
        ConfigLib config = DBFManager.configLib.Data(1) as ConfigLib;
        // The price is taken off only for a paid reset, matching the check in OnBtnClick.
        if (config.ResetRecord.ItemID > 0)
            Character.DelItem(config.ResetRecord.ItemID, config.ResetRecord.Value);
        Character.ins.totalRound = 0;
        Character.ins.winRound = 0;
        UpdateUI();
    }
}
