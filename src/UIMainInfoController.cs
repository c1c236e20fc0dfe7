/*
 * The info bar over the main screens: the player's name, level, coin, gold and the active
 * companion's stamina, redrawn every frame while it is shown so spending and rewards show at once.
 */
using UnityEngine;

public class UIMainInfoController : UIFrameWork.UIController
{
    static UIMainInfoController _instance = null;
    public static UIMainInfoController instance
    {
        get
        {
            if (_instance == null)
                _instance = UIManager.instance.GetUI<UIMainInfoController>();

            return _instance;
        }
    }

    [SerializeField]
    UILabel _lbName;
    [SerializeField]
    UILabel _lbLv;
    [SerializeField]
    UILabel _lbCoin;
    [SerializeField]
    UILabel _lbGold;
    [SerializeField]
    UILabel _lbStamina;

    public override void Open(params object[] values)
    {
        base.Open();
        UpdateUI();
    }

    public override void Close()
    {
        base.Close();
    }

    void Update()
    {
        if (visible && Character.ins != null)
            UpdateUI();
    }

    void UpdateUI()
    {
        _lbName.text = Character.ins.playName;
        _lbLv.text = Character.ins.lv.ToString();
        _lbCoin.text = Character.ins.coin.ToString();
        _lbGold.text = Character.ins.gold.ToString();

        Character.NpcInfo npc = Character.GetNpc(Character.ins.charID);
        _lbStamina.text = (npc == null ? 0 : npc.stamina).ToString();
    }
}
