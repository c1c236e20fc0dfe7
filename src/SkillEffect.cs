/*
 * Accumulates a player's skill effects as at most one value per skill type. AddEffect merges
 * repeated types, the typed getters read single totals with 0 for an absent type, and effectList
 * exposes the live list, whose order is the order in which types were first added.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillEffect
{
    private List<EffectData> _effectList = new List<EffectData>();

    /// <summary>
    /// Returns the list itself, not a copy, so changes made through it also change what the getters
    /// read.
    /// </summary>
    public List<EffectData> effectList
    {
        get
        {
            return _effectList;
        }
    }

    public int attackPer
    {
        get
        {
            EffectData effect = _effectList.Find (x => x.type == Model.DBF.SkillLib.SkillType.Type3);
            // Returns 0 when no Type3 entry exists. The other getters below follow the same rule
            // for their own types.
            return effect == null ? 0 : effect.val;
        }
    }

    public int deattackPer
    {
        get
        {
            EffectData effect = _effectList.Find (x => x.type == Model.DBF.SkillLib.SkillType.Type6);
            return effect == null ? 0 : effect.val;
        }
    }

    public int healPer
    {
        get
        {
            EffectData effect = _effectList.Find (x => x.type == Model.DBF.SkillLib.SkillType.Type4);
            return effect == null ? 0 : effect.val;
        }
    }

    public int bleedPer
    {
        get
        {
            EffectData effect = _effectList.Find (x => x.type == Model.DBF.SkillLib.SkillType.Type7);
            return effect == null ? 0 : effect.val;
        }
    }

    public void AddEffect (Model.DBF.SkillLib.SkillType skillType, int value)
    {
        // Adds to an existing entry of the same type. For example, AddEffect(Type3, 10) followed
        // by AddEffect(Type3, 5) leaves one entry with 15, and attackPer then returns 15.
        EffectData effect = _effectList.Find (x => x.type == skillType);
        if (effect == null) {
            effect = new EffectData () { type = skillType, val = value };
            _effectList.Add (effect);
        } else {
            effect.val += value;
        }
    }

    public class EffectData
    {
        public Model.DBF.SkillLib.SkillType type = Model.DBF.SkillLib.SkillType.Type1;
        public int  val;
    }
}
