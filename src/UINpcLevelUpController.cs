/*
 * Shows a level-up notice for one NPC. NpcLevelUpUI, subscribed to Character's level-up event in
 * Awake, stores the NPC's ID from Character.ins.levelUpID, resets that field to zero and asks
 * MessageManager to open the dialog. Open then calls UpdateUI, which reads the NPC's level and
 * fills in its title, portrait, attack value and skill count, treating an unknown NPC as level 1.
 * A button click plays a closing animation, and OnTweenEnd closes the panel.
 */
using UnityEngine;
using UIFrameWork;
using Model.DBF;

public class UINpcLevelUpController : UIController
{
    [SerializeField] UILabel _level;
	[SerializeField] UISprite _uiTitle;
	[SerializeField] UILabel _lbTitle;
    [SerializeField] UISprite _uiNpc;
    [SerializeField] UILabel _skill;
    [SerializeField] UILabel _powerVal;
    [SerializeField] GameObject _goSkillUp;

	/// <summary>
	/// ID of the NPC to display; it is set by NpcLevelUpUI before the dialog opens.
	/// </summary>
	int _npcId = 1;
    
	//提供简易引用的接口
	private static UINpcLevelUpController _instance = null;
	public static UINpcLevelUpController instance
	{
		get
		{
			if(null == _instance)
			{
				_instance = UIManager.instance.GetUI<UINpcLevelUpController>();
			}
			return _instance;
		}
	}

	public override void Open (params object[] values)
	{
		base.Open();

        UpdateUI();
	}
    
    public override void Close ()
    {
        if(!visible)
        {
            return;
        }
        base.Close();
    }
    
    public void OnBtnClick()
    {
        SoundManager.instance.PlayEventSound(EventSource.button_sound_check, true);
		UIButton.current.GetComponent<UIPlayAnimation>().Play(true);
    }

    public void OnTweenEnd()
    {
        Close();
    }

    void UpdateUI()
    {
        Character.NpcInfo npc = Character.GetNpc(_npcId);
        _level.text = string.Format(StrUtil.instance.Get(803), ((npc != null)? npc.lv : 1));
        if (npc != null)
        {
            // Level 1 gets one title sprite and text; every higher level shares the other.
            _uiTitle.spriteName = npc.lv == 1 ? "Training022" : "Training006";
            _lbTitle.text = npc.lv == 1 ? StrUtil.instance.Get(801) : StrUtil.instance.Get(802);
        }
        else
        {
            _uiTitle.spriteName = "Training022";
            _lbTitle.text = StrUtil.instance.Get(801);
        }
        SnatchStageLib snatchData = DBFManager.snatchStageLib.Data(_npcId) as SnatchStageLib;
        if (snatchData != null)
        {
            _uiNpc.spriteName = snatchData.GetNpcHeadAct(npc != null ? npc.lv : 1);
            _uiNpc.keepAspectRatio = UIWidget.AspectRatioSource.Free;
            _uiNpc.MakePixelPerfect();
            // Attack grows linearly with level; for example BaseATK 10, GrowingATK 2 and level 3
            // give 10 + 2 × 3 = 16.
            _powerVal.text = (snatchData.BaseATK + snatchData.GrowingATK * (npc != null ? npc.lv : 1)).ToString();
        }

        SkillLib skillLib = DBFManager.skillLib.Data(_npcId) as SkillLib;
        if (skillLib != null)
        {
            int count = 0;
            string skillStr = StrUtil.instance.Get(804);
            bool isUp = false;
            if (npc != null)
            {
                SkillUpgradeLib upLV;
                // Upgrade rows are keyed by npcId × 1000 plus a running number, so NPC 5 uses keys
                // 5001, 5002 and so on. Counting stops at the first missing key or at the first
                // row whose required level is above the NPC's, so rows must be ordered by required
                // level.
                int upgradeKey = _npcId * 1000 + 1;
                upLV = DBFManager.skillUpgradeLib.Data(upgradeKey++) as SkillUpgradeLib;
                while (upLV != null && upLV.RequireLV <= npc.lv)
                {
                    count++;
                    if (upLV.RequireLV == npc.lv)
                    {
                        isUp = true;
                        // When an upgrade unlocks exactly at this level, the {0} placeholder is
                        // first replaced by a colour-tagged {0}, so the Format call after the loop
                        // puts the count inside the colour tag.
                        skillStr = string.Format(skillStr, "[bfffd7]{0}[-]");
                    }
                    upLV = DBFManager.skillUpgradeLib.Data(upgradeKey++) as SkillUpgradeLib;
                }
            }

            skillStr = string.Format(skillStr, count);
            NGUITools.SetActiveSelf(_goSkillUp, isUp);
            _skill.text = skillStr;
        }
        SoundManager.instance.PlayEventSound(36, true);
    }

    public void NpcLevelUpUI()
    {
        _npcId = Character.ins.levelUpID;
		Character.ins.levelUpID = 0;
		MessageManager.instance.OpenMessageDialog(MessageManager.MessageDialog.NpcLevelUp);
    }

    public void Awake()
    {
        Character.ins.OnNpcLevelUp += NpcLevelUpUI;
    }

    void OnDestroy()
    {
        // Character may already be destroyed during shutdown, so the unsubscribe is skipped in
        // that case.
        if(null == Character.ins)
        {
            return;
        }
        Character.ins.OnNpcLevelUp -= NpcLevelUpUI;
    }
}
