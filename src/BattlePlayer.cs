/*
 * Models one fighter's HP, attack and skills, reading levels, buffs and stats from DBFManager
 * tables. When team is set, HP, max HP, attack and skill effects are read from and written to the
 * team object instead of the player's own fields. The constructors build an NPC from a difficulty
 * row, a player from its buff levels, a player from explicit values, or a stage boss. The boss
 * path sets _stageID, which switches Atk, GetSkill and CalAtk to boss rules. BattleModeB drives
 * the class through CalAtk, UseSkill and nowHP, and skills reach the opponent through target.
 */
using UnityEngine;
using System;
using GamePlay;

using Model.DBF;
using ToolLib = NLToolLib.ToolLib;

public class BattlePlayer
{
	public Talk talk = new Talk();
	public Expedition.Battle.Team team;
	int _buffLv = 1;
	int _buffFastLv = 1;
	int _maxHP = 50;
	int _nowHP = 50;
	int _baseAtk = 70;
	public int playerLv = 1;
	public int charID = -1;
	public int charLv = 1;
	public string FBID = string.Empty;
	public int skillPer;
	public int skillID = -1;
	public int buffAtk;
	public int buffFastAtk;
	public int dmgHp;
	public int dmgContHp;
	public int healHp;
	public SkillEffect _skillEffect = new SkillEffect();
	/// <summary>
	/// Routed to the team when one is set, so players sharing a team share one set of effects.
	/// </summary>
	public SkillEffect skillEffect {
		get {
			return team == null ? _skillEffect : team.skillEffect;
		}
		set {
			if (team == null) _skillEffect = value;
			else team.skillEffect = value;
		}
	}
	/// <summary>
	/// Opponent that UseSkill damages or debuffs; it must be set before a skill is used.
	/// </summary>
	public BattlePlayer target;
	int _stageID = -1;

	/// <summary>
	/// The int overload of Random.Range excludes its upper bound, so LvRange {3, 6} gives levels 3
	/// to 5. If the difficulty row is missing, the defaults stay and only buffs and HP are loaded;
	/// _buffFastLv stays at 1 either way.
	/// </summary>
	public BattlePlayer(int chrID, int diffcult)
	{
		charID = chrID;
		skillID = GetSkill();
		
		DiffcultLib diffLib = DBFManager.diffcultLib.Data(diffcult) as DiffcultLib;
		if (diffLib != null)
		{
			playerLv = UnityEngine.Random.Range(diffLib.LvRange[0], diffLib.LvRange[1]);
			charLv = UnityEngine.Random.Range(diffLib.SkillLvRange[0], diffLib.SkillLvRange[1]);
			_buffLv = UnityEngine.Random.Range(diffLib.BuffRange[0], diffLib.BuffRange[1]);
			skillPer = Character.GetSkillPower_Npc(chrID, charLv);
		}
		LogUtil.instance.Log("對手難度: " + diffcult + ", 等級: " + playerLv + ", 技能等級: " + charLv + ", Buff等級: " + _buffLv);
		InitBuff();
		InitHp();
	}

	public BattlePlayer(int lv, int id, int chrLv)
	{
		playerLv = lv;
		charID = id;
		charLv = chrLv;
		skillID = GetSkill();
		// Missing buff info means level 0, which makes InitBuff look up rows 400 and 700.
		Character.BuffInfo info = Character.GetBuff(4);
		_buffLv = info == null ? 0 : info.lv;
		info = Character.GetBuff(7);
		_buffFastLv = info == null ? 0 : info.lv;
		
		skillPer = Character.GetSkillPower(id);
		InitBuff();
		InitHp();
	}

	public BattlePlayer(int lv, int id, int chrLv, int skillPower, int buffLv, int buffFastLv)
	{
		playerLv = lv;
		charID = id;
		charLv = chrLv;
		skillID = GetSkill();
		skillPer = skillPower;
		_buffLv = buffLv;
		_buffFastLv = buffFastLv;
		InitBuff();
		InitHp();
	}

	public BattlePlayer(int stageID)
	{
		// An unknown stage returns early, leaving the defaults and _stageID at -1, so this player
		// then follows non-boss rules. _stageID is set before GetSkill so that the boss's skill ID
		// is used.
		AnabasisStageLib stageLib = DBFManager.teamPlayStageLib.Data(stageID) as AnabasisStageLib;
		if (stageLib == null) return;
		_stageID = stageID;
		playerLv = 1;
		charID = stageLib.Boss.Talk;
		charLv = stageLib.Boss.LV;
		nowHP = maxHP = stageLib.Boss.HP;
		skillID = GetSkill();
		SkillLib skillLib = DBFManager.skillLib.Data(skillID) as SkillLib;
		skillPer = skillLib.BasePercent;
	}

	public int nowHP
	{
		get
		{ 
			return team == null ? _nowHP : team.nowHp;
		}
		set
		{
			if (team == null) {
				_nowHP = 0;
				_nowHP = value;
			}
			else {
				team.nowHp = 0;
				team.nowHp = value;
			}
		}
	}

	public int maxHP
	{
		get
		{ 
			return team == null ? _maxHP : team.maxHp;
		}
		set
		{ 
			if (team == null) {
				_maxHP = 0;
				_maxHP = value;
			}
			else {
				team.maxHp = 0;
				team.maxHp = value;
			}
		}
	}

	/// <summary>
	/// Raises the base skill percent by the link row's effect percent, rounding up: skillPer 40
	/// with Effect 50 gives ceil(40 × 1.5) = 60. A missing skill or link row keeps skillPer
	/// unchanged.
	/// </summary>
	public int LinkSkillPer(int linkCount)
	{
		int per = skillPer;
		SkillLib skillLib = DBFManager.skillLib.Data(skillID) as SkillLib;
		if (skillLib == null) return per;
		SkillLib.LinkInfo linkInfo = skillLib.GetLinkInfo(linkCount);
		if (linkInfo == null) return per;
		per = Mathf.CeilToInt(per * (1+linkInfo.Effect/100f));
		return per;
	}

	/// <summary>
	/// Without a team, a non-boss reads the stage row keyed by charID and computes BaseATK +
	/// (charLv − 1) × GrowingATK; base 20 and growth 5 at level 3 give 30. A missing row falls back
	/// to _baseAtk.
	/// </summary>
	public int Atk
	{
		get {
			int atk = 0;
			if (team == null) {
				if (_stageID == -1) {
					SnatchStageLib stageLib = DBFManager.snatchStageLib.Data(charID) as SnatchStageLib;
					if (stageLib == null) return _baseAtk;
					atk = stageLib.BaseATK + (charLv-1)*stageLib.GrowingATK;
				}
				else {
					AnabasisStageLib stageLib = DBFManager.teamPlayStageLib.Data(_stageID) as AnabasisStageLib;
					if (stageLib == null) return _baseAtk;
					atk = stageLib.Boss.ATK;
				}
			}
			else {
				atk = team.ATK;
			}
			return atk;
		}
	}

	public void InitTalk(string inGame, string[] ansRight, string win)
	{
		talk.InGame = inGame;
		// The answers are copied, so later edits to the caller's array do not change talk; a null
		// array throws.
		talk.ansRight = new string[ansRight.Length];
		Array.Copy(ansRight, talk.ansRight, ansRight.Length);
		talk.win = win;
	}

	void InitBuff()
	{ 
		// Buff rows are keyed 400 + attack buff level and 700 + speed buff level; a missing row
		// leaves that buff at 0.
		int id = 400 + _buffLv;
		BuffEffectLib buffLib = DBFManager.buffEffectLib.Data(id) as BuffEffectLib;
		buffAtk = buffLib == null ? 0 : buffLib.BuffValue;
		id = 700 + _buffFastLv;
		buffLib = DBFManager.buffEffectLib.Data(id) as BuffEffectLib;
		buffFastAtk = buffLib == null ? 0 : buffLib.BuffValue;
	}

	void InitHp()
	{
		RoleConfigLib roleLib = DBFManager.roleConfigLib.Data(playerLv) as RoleConfigLib;
		if (roleLib != null) {
			// Without a role row for playerLv, HP stays at the default 50.
			nowHP = maxHP = roleLib.HP;
		}
	}

	int GetSkill()
	{
		// Non-boss skills use the character's ID as the skill ID.
		if (_stageID != -1) {
			AnabasisStageLib stageLib = DBFManager.teamPlayStageLib.Data(_stageID) as AnabasisStageLib;
			if (stageLib == null) return -1;
			return stageLib.Boss.SkillID;
		}
		return charID;
	}

	/// <summary>
	/// Does nothing when there are no links, the caster is dead or the skill is unknown. Each type
	/// deals a normal CalAtk hit and then: Type1 multiplies it by 1 + per/100; Type2 heals per% of
	/// max HP; Type5 heals per% of the hit; Type8 adds per% of the target's current HP. Type3 and
	/// Type4 add a lasting effect to the caster, Type6 and Type7 to the target. Type5 example: a
	/// hit of 120 with per 25 heals 30.
	/// </summary>
	public void UseSkill(int linkCount, float ansTime)
	{
		if (linkCount <= 0 || nowHP <= 0) return;
		Debug.Log(skillID);
		SkillLib skillLib = DBFManager.skillLib.Data(skillID) as SkillLib;
		if (skillLib == null) return;
		int healVal = 0;
		int atkVal = 0;
		int per = LinkSkillPer(linkCount);
		switch ((SkillLib.SkillType)skillLib.Type)
		{
		case SkillLib.SkillType.Type1:
			atkVal = Mathf.CeilToInt(CalAtk(ansTime) * (1+per/100f));
			break;
		case SkillLib.SkillType.Type3:
			skillEffect.AddEffect(SkillLib.SkillType.Type3, per);
			atkVal = CalAtk(ansTime);
			break;
		case SkillLib.SkillType.Type2:
			atkVal = CalAtk(ansTime);
			healVal = Mathf.CeilToInt(maxHP*per/100f);
			break;
		case SkillLib.SkillType.Type4:
			atkVal = CalAtk(ansTime);
			skillEffect.AddEffect(SkillLib.SkillType.Type4, per);
			break;
		case SkillLib.SkillType.Type5:
			atkVal = CalAtk(ansTime);
			healVal = Mathf.CeilToInt(atkVal * per/100f);
			break;
		case SkillLib.SkillType.Type6:
			atkVal = CalAtk(ansTime);
			target.skillEffect.AddEffect(SkillLib.SkillType.Type6, per);
			break;
		case SkillLib.SkillType.Type7:
			atkVal = CalAtk(ansTime);
			target.skillEffect.AddEffect(SkillLib.SkillType.Type7, per);
			break;
		case SkillLib.SkillType.Type8:
			atkVal = CalAtk(ansTime);
			atkVal += Mathf.CeilToInt(target.nowHP * per/100f);
			break;
		}
		// The target is not clamped here; BattleModeB.Attack clamps it at zero afterwards. Healing
		// needs the caster alive and is capped at max HP.
		if (atkVal > 0) target.nowHP -= atkVal;
		if (nowHP > 0 && healVal > 0) {
			nowHP += healVal;
			nowHP = Mathf.Min(maxHP, nowHP);
		}
		if (healVal > 0 || atkVal > 0) LogUtil.instance.Log("技能%數: " + per + ", 技能攻擊: " + atkVal + ", 技能回復: " + healVal);
		if (skillEffect.healPer > 0 || skillEffect.attackPer > 0 || skillEffect.deattackPer > 0 || skillEffect.bleedPer>0)
			LogUtil.instance.Log("持續型技能: " + per + ", 技能攻擊(%): " + skillEffect.attackPer + ", 技能回復(%): " + skillEffect.healPer + ", 持續型技能扣血(%): " + skillEffect.bleedPer + ", 技能攻擊下降(%): " + skillEffect.deattackPer);
	}

	public bool CheckHealEffect()
	{
		return !(skillEffect.healPer == 0);
	}

	/// <summary>
	/// Returns true whenever healPer is nonzero, even when nothing was healed because the player is
	/// dead or the value is negative. The heal is ceil(maxHP × healPer / 100), capped at max HP.
	/// </summary>
	public bool TriggerHealEffect()
	{
		if (skillEffect.healPer == 0) return false;
		int healVal = 0;
		if (nowHP > 0 && skillEffect.healPer > 0) {
			healVal = Mathf.CeilToInt(maxHP * skillEffect.healPer / 100f);
			nowHP += healVal;
			nowHP = Mathf.Min(maxHP, nowHP);
		}
		LogUtil.instance.Log("持續型技能回復: " + healVal + ", 技能攻擊: " + skillEffect.attackPer + ", 技能攻擊下降: " + skillEffect.deattackPer);
		return true;
	}

	/// <summary>
	/// Same pattern for bleeding: returns true whenever bleedPer is nonzero, takes ceil(maxHP ×
	/// bleedPer / 100) from a living player, and floors HP at 0.
	/// </summary>
	public bool TriggerBleedEffect()
	{
		if (skillEffect.bleedPer == 0) return false;
		int dmg = 0;
		if (nowHP > 0 && skillEffect.bleedPer > 0) {
			dmg = Mathf.CeilToInt(maxHP * skillEffect.bleedPer / 100f);
			nowHP -= dmg;
			nowHP = Mathf.Max(0, nowHP);
		}
		LogUtil.instance.Log("技能攻擊: " + skillEffect.attackPer + ", 持續型技能扣血: " + dmg + ", 技能攻擊下降: " + skillEffect.deattackPer);
		return true;
	}
	
	/// <summary>
	/// For players: ceil((_baseAtk + Atk) × (speed × (1 + buffFastAtk/100) + buffAtk/100) × skill),
	/// floored at 0, where speed is 1 + (10 − ansTime) × 0.2 and skill is 1 + attackPer/100 −
	/// deattackPer/100. Example: Atk 30, ansTime 5 and buffAtk 10 with no other buffs give 100 ×
	/// 2.1 = 210. For bosses: ceil(Atk × (7 + ans) × 0.2 × skill), with a time of 0 treated as 10;
	/// ATK 50 at 3 seconds gives 100.
	/// </summary>
	public int CalAtk(float ansTime)
	{
		int atk = 0;
		if (_stageID == -1) {
			float tmpBuffAtk = buffAtk;
			float tmpBuffFastAtk = buffFastAtk;
			tmpBuffAtk /= 100;
			tmpBuffFastAtk = 1f +tmpBuffFastAtk/100;
			int skillAtk = Atk;
			float bonusFast = 1 + (10-ansTime)*0.2f;
			float tmpBuff = bonusFast * tmpBuffFastAtk;
			float tmpSkillAtk = 1f +skillEffect.attackPer/100f -skillEffect.deattackPer/100f;
			atk = Mathf.CeilToInt(((_baseAtk + skillAtk) * (tmpBuff + tmpBuffAtk)) * tmpSkillAtk);
			atk = Mathf.Max(0, atk);
			LogUtil.instance.Log("攻擊力: " + atk);
		}
		else {
			int skillAtk = Atk;
			float tmpSkillAtk = 1f +skillEffect.attackPer/100f -skillEffect.deattackPer/100f;
			float ans = ansTime;
			if (ans == 0) ans = 10;
			atk = Mathf.CeilToInt(skillAtk * (7 + ans) * 0.2f * tmpSkillAtk);
			LogUtil.instance.Log("Boss攻擊力: " + atk);
		}
		return atk;
	}

	/// <summary>
	/// Text lines filled by InitTalk; each is empty by default.
	/// </summary>
	public class Talk
	{
		public string InGame = string.Empty;
		public string[] ansRight = new string[]{};
		public string win = string.Empty;
	}
}
