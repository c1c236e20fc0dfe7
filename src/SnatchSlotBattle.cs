/*
 * Shows one raid-stage opponent. SetData stores a stage record, UpdateUI fills in the name, skill,
 * attack, level and portrait, and then UpdateStone marks the required items. Whether Character
 * holds a cached NPC decides the attack bonus, the level text, the portrait level and the
 * background fade.
 */
using Model;
using Model.DBF;
using System;
using System.Collections.Generic;
using UnityEngine;




/// <summary>
/// 搜刮關卡戰鬥節點
/// </summary>
public class SnatchSlotBattle : MonoBehaviour
{
    /// <summary>
    /// Set only through SetData. UpdateUI does nothing while it is null, and UpdateStone assumes it
    /// is non-null.
    /// </summary>
    SnatchStageLib _data;

    [SerializeField]
    private UILabel _lbNpcName;
    [SerializeField]
    private UILabel _lbNpcSkill;
    [SerializeField]
    private UILabel _lbNpcPowerVal;
    [SerializeField]
    private UILabel _lbNpcLv;
    [SerializeField]
    private UISprite _uiNpc;
    [SerializeField]
    private UISprite _uiBG;
    [SerializeField]
    private UIGrid _stone;

    public void SetData(SnatchStageLib data)
    {
        _data = data;
        UpdateUI();
    }


    public void UpdateUI()
    {
        if (_data == null) { return; }

        // 資料處理
        SkillLib skillData = DBFManager.skillLib.Data(_data.GUID) as SkillLib;

        // UI變更
        _lbNpcName.text = _data.NAME;

        // 計算武力值
        int npcATK = _data.BaseATK;
        int skillPower = Character.GetSkillPower(_data.GUID);
        string npcSkill = skillData == null ? string.Empty : skillData.Desc;

        Character.NpcInfo cacheNpc = Character.GetNpc(_data.GUID);
        // A met opponent gains GrowingATK per level: base 100, growth 5 and level 3 give 115. An
        // unmet one keeps the base value.
        npcATK += cacheNpc == null ? 0 : _data.GrowingATK * cacheNpc.lv;

        string skillPowerFormat = string.Format("[b][bfffd7]{0}%[-][/b]", skillPower);
        int endIndex = npcSkill.IndexOf("%");
        // The first percent sign is removed and the text is used as a format string, so "Deal {0}%
        // damage" with power 30 becomes "Deal [b][bfffd7]30%[-][/b] damage".
        npcSkill = string.Format(endIndex == -1 ? npcSkill : npcSkill.Remove(endIndex, 1), skillPowerFormat);

        _lbNpcSkill.text = npcSkill;
        _lbNpcPowerVal.text = string.Format(StrUtil.instance.Get(352), npcATK.ToString());
        _lbNpcLv.text = cacheNpc == null ? StrUtil.instance.Get(356) : string.Format(StrUtil.instance.Get(357), cacheNpc.lv);

        // 頭貼處理
        SnatchStageLib cfgSnatchStageLib = DBFManager.snatchStageLib.Data(_data.GUID) as SnatchStageLib;
        // Without config the sprite name comes from the GUID, so 7 gives "Head007". An unmet
        // opponent uses level 0.
        string act = cfgSnatchStageLib == null ? string.Format("Head{0:000}", _data.GUID) : cacheNpc == null ?
            cfgSnatchStageLib.GetNpcHeadAct(0) : cfgSnatchStageLib.GetNpcHeadAct(cacheNpc.lv);

        _uiNpc.spriteName = act;
        _uiNpc.MakePixelPerfect();
        _uiBG.alpha = (float)(cacheNpc == null ? 0.5 : 1d);
        UpdateStone();
    }

    /// <summary>
    /// 更新石頭外部顯示
    /// </summary>
    private void UpdateStone()
    {
        SnatchStageLib lib = DBFManager.snatchStageLib.Data(_data.GUID) as SnatchStageLib;
        List<Transform> list = _stone.GetChildList();

        Transform stone = null;
        UISprite uiImg = null;
        ItemBaseData itemData = null;
        long hasItem = 0;

        for (int i = 0; i < list.Count; i++)
        {
            stone = list[i];
            // Child i shows Require[i], so Require needs at least as many entries as the grid has
            // children. A value of -1 hides that slot.
            NGUITools.SetActiveSelf(stone.gameObject, lib != null && lib.Require[i] != -1);

            if (lib != null && lib.Require[i] != -1)
            {
                uiImg = stone.FindChild("uiPic").GetComponent<UISprite>();
                itemData = DBFManager.itemObjLib.Data(lib.Require[i]) as ItemBaseData;
                hasItem = Character.GetItemCount(lib.Require[i]);
                // The icon shows only when the item has data and the player owns at least one.
                NGUITools.SetActiveSelf(uiImg.gameObject, itemData != null && hasItem > 0);

                if (itemData != null)
                {
                    // Act is split on '/' and the second segment is used, so "Item/Stone01" gives
                    // "Stone01".
                    uiImg.spriteName = itemData.Act.Split('/')[1];
                }
            }
        }
    }
}
