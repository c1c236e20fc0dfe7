/*
 * Shows one NPC choice slot by combining a SnatchStageLib row with the player's owned NPC record,
 * if there is one, and keeps its stamina readout current. SetData stores the row and calls
 * UpdateUI, which caches _npcInfo. Update calls UpdateStamina every frame, but that does nothing
 * until UpdateUI has found an owned NPC. The button is enabled only for an owned NPC whose teamPos
 * is -1, and the same test picks full or half background alpha.
 */
using System.Collections.Generic;
using UnityEngine;
using Model.DBF;

public class NpcSelectSlot : MonoBehaviour
{
    private SnatchStageLib _data;
    private Character.NpcInfo _npcInfo;
    [SerializeField]
    UILabel _lbNpcName;
    [SerializeField]
    UILabel _lbNpcSkill;
    [SerializeField]
    UILabel _lbNpcPowerVal;
    [SerializeField]
    UILabel _lbNpcLv;
    [SerializeField]
    UILabel _lbNpcLvMax;
    [SerializeField]
    UILabel _lbNpcSkillLv;
    [SerializeField]
    UISprite _uiNpc;
    [SerializeField]
    UISprite _uiInteam;
    [SerializeField]
    UISprite _uiBG;
    [SerializeField]
    UILabel _lbStamina;
    [SerializeField]
    UILabel _lbStaminaTime;
    [SerializeField]
    GameObject _goStamina;


    public void SetData(SnatchStageLib data)
    {
        _data = data;
        UpdateUI();
    }

    void Update()
    {
        UpdateStamina();
    }

    public void UpdateUI()
    {
        if (_data == null)
        {
            return;
        }
        SkillLib skillInfo = DBFManager.skillLib.Data(_data.GUID) as SkillLib;

        _lbNpcName.text = _data.NAME;

        int power = _data.BaseATK;
        int powerSkillGrow = Character.GetSkillPower(_data.GUID);
        string skillDesc = skillInfo == null ? string.Empty : skillInfo.Desc;

        // Null when the player does not own this NPC, so level, skill count and stamina fall back
        // to their defaults.
        _npcInfo = Character.GetNpc(_data.GUID);
        // An owned NPC adds growth per level. For example, BaseATK 100, GrowingATK 5 and lv 3 give
        // 115.
        power += _npcInfo == null ? 0 : _data.GrowingATK * _npcInfo.lv;

        string percentColor = string.Format("[b][bfffd7]{0}%[-][/b]", powerSkillGrow);
        // The first "%" is removed so the description becomes a format string whose {0} takes the
        // bold, colored percentage. For example, "+{0}% dmg" with 12 becomes
        // "+[b][bfffd7]12%[-][/b] dmg".
        int idx = skillDesc.IndexOf("%");
        _lbNpcSkill.text = string.Format(idx == -1 ? skillDesc : skillDesc.Remove(idx,1), percentColor);
        
        _lbNpcPowerVal.text = string.Format(StrUtil.instance.Get(352), power.ToString());
        _lbNpcLv.text = _npcInfo == null ? StrUtil.instance.Get(356) : string.Format(StrUtil.instance.Get(357), _npcInfo.lv);
        _uiBG.alpha = _npcInfo != null && _npcInfo.teamPos == -1 ? 1 : 0.5f;
        GetComponent<UIButton>().isEnabled = _npcInfo != null && _npcInfo.teamPos == -1;

        ConfigLib config = DBFManager.configLib.Data(1) as ConfigLib;
        _lbNpcLvMax.text = string.Format("/{0}", config.RoleMaxLv);

        _lbNpcSkillLv.text = (_npcInfo == null ? 0 : _npcInfo.skillUpgradeList.Count).ToString();

        NGUITools.SetActiveSelf(_uiInteam.gameObject, _npcInfo != null && _npcInfo.teamPos != -1);

        _uiNpc.spriteName = _npcInfo == null ? _data.GetNpcHeadAct(0) : _data.GetNpcHeadAct(_npcInfo.lv);
        _uiNpc.MakePixelPerfect();

        NGUITools.SetActiveSelf(_goStamina, (_npcInfo != null));
    }

    void UpdateStamina()
    {
        if (_npcInfo == null)
        {
            return;
        }
        _lbStamina.text = _npcInfo.stamina.ToString();
        
        ConfigLib config = DBFManager.configLib.Data(1) as ConfigLib;
        
        // At or above the configured DefaultHP, the full-stamina text and a yellow tint replace
        // the countdown.
        if (_npcInfo.stamina >= config.DefaultHP)
        {
            _lbStaminaTime.text = StrUtil.instance.Get(1051);
            _lbStamina.color = new Color(1f, 1f, 132f/255f);
        }
        else
        {
            // nextStaminaTick is read as TimeSpan ticks of 100 ns each, and only the minutes and
            // seconds parts are printed. For example, 900,000,000 ticks shows "01 : 30".
            System.TimeSpan tt = new System.TimeSpan(_npcInfo.nextStaminaTick);
            _lbStaminaTime.text = string.Format("{0:00} : {1:00}", tt.Minutes, tt.Seconds);
            _lbStamina.color = Color.white;
        }
    }

    public void OnBuyBtnClick()
    {
        UIShopController.instance.OpenTween(UIShopController.Type.Hp, _npcInfo.roleID);
    }
}
