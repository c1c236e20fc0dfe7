/*
 * Drives the combat screen's per-turn visual feedback by toggling and animating NGUI widgets
 * assigned in the inspector. Init returns every piece to its hidden or start state. The Show
 * methods then fill a label, activate an object and start its animation or tween. ShowSkill,
 * ShowChat and ShowHpAni are iterators, so they only run when the caller starts them as
 * coroutines, and each hides what it showed once its wait ends. UpdateSkillBuffValue copies a
 * player's accumulated SkillEffect entries into the fixed buff slots. No state is kept between
 * calls except the widgets' own active and animation state.
 */
using UnityEngine;
using System.Collections;

public class EffectControl : MonoBehaviour
{
    #region   //战斗回合的特效播放
    [SerializeField]
    private GameObject _firstAttack;
    [SerializeField]
    private GameObject _lastAttack;
    [SerializeField]
    private GameObject _goContinuous;
    [SerializeField]
    private UILabel _lbContinuousTimes;
    [SerializeField]
    private UILabel _lbBonus;
    [SerializeField]
    private GameObject _powerBonus;
    [SerializeField]
    private UILabel _lbPowerBonus;
    [SerializeField]
    private GameObject _skill;
    [SerializeField]
    private UILabel _lbSkillName;
    [SerializeField]
    private GameObject _goSkillLink;
    [SerializeField]
    private UILabel _lbSkillLink;
    [SerializeField]
    private TweenPosition _skillEffect;
    [SerializeField]
    private UILabel _lbSkillEffect;
    [SerializeField]
    private GameObject _goChat;
    [SerializeField]
    private UILabel _lbChatContent;
    [SerializeField]
    private UILabel _lbHeal;
    [SerializeField]
    private UILabel _lbDmg;
    [SerializeField]
    private GameObject _healHp;
    [SerializeField]
    private GameObject _decreaseHp;
    [SerializeField]
    private GameObject _atkAddBuff;
    [SerializeField]
    private GameObject _atkDecreaseBuff;
    [SerializeField]
    private Buff[] _buff = new Buff[3];
    #endregion

    public void Init()
    {
        NGUITools.SetActiveSelf(_firstAttack, false);
        NGUITools.SetActiveSelf(_lastAttack, false);
        NGUITools.SetActiveSelf(_skillEffect.gameObject, false);
        NGUITools.SetActiveSelf(_goChat, false);
        NGUITools.SetActiveSelf(_lbDmg.gameObject, false);
        NGUITools.SetActiveSelf(_lbHeal.gameObject, false);
        // Rewinds the tween so the next ShowSkillEffectAni slides in from its start position
        // rather than from wherever a previous reverse stopped.
        _skillEffect.ResetToBeginning();
        // Playing the power bonus animation in reverse takes it back to its start, so
        // ShowPowerBonus always begins from the same state.
        _powerBonus.GetComponent<UIPlayAnimation>().PlayReverse();
    }

    //首先或者攻击
    public void ShowFirstOrLast(bool first)
    {
        // Exactly one of the two markers is active after this call.
        NGUITools.SetActiveSelf(_firstAttack, first);
        NGUITools.SetActiveSelf(_lastAttack, !first);
    }

    //连续攻击
    public void ShowContinuous(int count, int bonus)
    {
        _lbContinuousTimes.text = count.ToString();
        _lbBonus.text = "+" + bonus.ToString() + "%";
        _goContinuous.GetComponent<Animation>().Play();
    }

    //威力加成
    public void ShowPowerBonus(int bonus)
    {
        _lbPowerBonus.text = "威力+" + bonus.ToString() + "%";
        _powerBonus.GetComponent<UIPlayAnimation>().PlayForward();
    }

    //技能名称
    public IEnumerator ShowSkill(string skillName, string info)
    {
        NGUITools.SetActiveSelf(_skill, true);
        // The link row appears only when info has text; the label is still assigned either way.
        NGUITools.SetActiveSelf(_goSkillLink, !string.IsNullOrEmpty(info));
        _lbSkillName.text = skillName;
        _lbSkillLink.text = info;
        // Polls every 0.1 seconds until the clip ends. If the clip is not playing at the first
        // check, the panel is hidden again in the same frame.
        while (_skill.GetComponent<Animation>().isPlaying)
        {
            yield return new WaitForSeconds(0.1f);
        }
        NGUITools.SetActiveSelf(_skill, false);
    }

    //技能影响
    public void ShowSkillEffectAni(string info)
    {
        _lbSkillEffect.text = info;
        NGUITools.SetActiveSelf(_skillEffect.gameObject, true);
        _skillEffect.PlayForward();
    }

    //关闭技能影响动画
    public void CloseSkillEffectAni()
    {
        // Reverses only an active tween. The object stays active afterwards; only Init deactivates
        // it.
        if(_skillEffect.gameObject.activeSelf)
        {
            _skillEffect.PlayReverse();
        }
    }

    //显示聊天
    public IEnumerator ShowChat(string content, float waitTime = 2, bool typeEffect = false)
    {
        NGUITools.SetActiveSelf(_goChat, true);
        _lbChatContent.text = content;
        TypewriterEffect te = _lbChatContent.GetComponent<TypewriterEffect>();
        // With typeEffect the text is typed out from the start; otherwise Finish shows it whole at
        // once, so the wait loop below ends almost immediately.
        if(typeEffect)
            te.ResetToBeginning();
        else
            te.Finish();
        while (te.isActive)
        {
            yield return new WaitForSeconds(0.1f);
        }
        // The bubble stays up for waitTime after the text is complete. With the default, that is 2
        // seconds past the last typed character.
        yield return new WaitForSeconds(waitTime);
        NGUITools.SetActiveSelf(_goChat, false);
    }

    //掉血
    public IEnumerator ShowHpAni(int val, float duration = 0, bool showSkillAni = false)
    {
        // Zero changes nothing and shows nothing, so the method ends before any delay.
        if(val == 0)
            yield break;
        if(duration > 0)
            yield return new WaitForSeconds(duration);
        UILabel lb = val > 0 ? _lbHeal : _lbDmg;
        // Only positive values get a sign added, because int.ToString already writes the minus.
        // For example, 30 gives "+30" on the heal label and -30 gives "-30" on the damage label.
        lb.text = (val > 0 ? "+" : string.Empty) + val.ToString();
        NGUITools.SetActiveSelf(lb.gameObject, true);
        // PlayQueued starts the clip after any clip already running on that label, so quick
        // successive hits do not cut each other off.
        lb.GetComponent<Animation>().PlayQueued(val > 0 ? "HpHeal" : "HpDmg");
        if(showSkillAni)
        {
            if (val > 0)
            {
                NGUITools.SetActiveSelf(_healHp, true);
                // Waits the full length of the extra clip before hiding it, so a caller that waits
                // on this coroutine resumes only after that overlay is gone.
                yield return new WaitForSeconds(_healHp.GetComponent<Animation>().clip.length);
                NGUITools.SetActiveSelf(_healHp, false);              
            }
            else if (val < 0)
            {
                NGUITools.SetActiveSelf(_decreaseHp, true);
                yield return new WaitForSeconds(_decreaseHp.GetComponent<Animation>().clip.length);
                NGUITools.SetActiveSelf(_decreaseHp, false);               
            }
        }
    }

    //技能buff
    public void UpdateSkillBuffValue(BattlePlayer p)
    {
        int val = 0;
        Model.DBF.SkillLib.SkillType type = Model.DBF.SkillLib.SkillType.Type1;
        // Slot i shows the i-th entry of the player's effect list, which is in the order the types
        // were first added. Slots beyond the list's count are hidden.
        for (int i = 0; i < _buff.Length; i++)
        {
            if(i < p.skillEffect.effectList.Count)
            {
                val = p.skillEffect.effectList[i].val;
                type = p.skillEffect.effectList[i].type;
                _buff[i].label.text = p.skillEffect.effectList[i].val + "%";
                // Types not listed here leave the slot's previous sprite and outline colour
                // unchanged.
                switch (type)
                {
                    case Model.DBF.SkillLib.SkillType.Type3:
                        _buff[i].icon.spriteName = "QA095";
                        _buff[i].label.effectColor = new Color(241f/255, 69f/255, 9f/255);
                        break;
                    case Model.DBF.SkillLib.SkillType.Type4:
                        _buff[i].icon.spriteName = "QA096";
                        _buff[i].label.effectColor = new Color(45f/255, 194f/255, 97f/255);
                        break;
                    case Model.DBF.SkillLib.SkillType.Type6:
                        _buff[i].icon.spriteName = "QA128";
                        _buff[i].label.effectColor = new Color(0f/255, 96f/255, 255f/255);
                        break;
                    case Model.DBF.SkillLib.SkillType.Type7:
                        _buff[i].icon.spriteName = "QA129";
                        _buff[i].label.effectColor = new Color(128f/255, 60f/255, 254f/255);
                        break;
                }
                // An entry whose value is zero or negative keeps its slot hidden. Only the label's
                // object is toggled here.
                NGUITools.SetActiveSelf(_buff[i].label.gameObject, val > 0);
            }
            else
            {
                NGUITools.SetActiveSelf(_buff[i].label.gameObject, false);
            }
        }
    }

    // 攻击Buff
    public void PlayAtkBuffAni(int power)
    {
        // A power of zero counts as an increase, so the add effect is shown for 0.
        if(power >= 0)
        {
            NGUITools.SetActiveSelf(_atkDecreaseBuff, false);
            NGUITools.SetActiveSelf(_atkAddBuff, true);
        }
        else
        {
            NGUITools.SetActiveSelf(_atkDecreaseBuff, true);
            NGUITools.SetActiveSelf(_atkAddBuff, false);
        }
    }
    public void StopAtkBuffAni()
    {
        NGUITools.SetActiveSelf(_atkAddBuff, false);
        NGUITools.SetActiveSelf(_atkDecreaseBuff, false);
    }

    //所有buff动画
    public void StopAllBuffAni()
    {
        // Atk buffs are currently the only buff effects, so stopping them stops all.
        StopAtkBuffAni();
    }

    /// <summary>
    /// Serializable so that each label and icon pair can be assigned in the inspector as one
    /// element of _buff.
    /// </summary>
    [System.Serializable]
    public class Buff
    {
        public UILabel label;
        public UISprite icon;
    }
}
