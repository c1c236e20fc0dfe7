/*
 * Holds the game's data tables as static DBFLoaders, each filled by LoadData from the data-table
 * bundle. A table's asset in the bundle is named after its row class; the three rule tabs share the
 * row class GameRulesLib and are named GameRulesLib, QuesAndAnsLib and TermsOfUseLib, and the item
 * table gathers the rows of every item row class. allLoader is declared first because each new
 * DBFLoader adds itself to it. Kept across scenes until the start screen clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Model.DBF;

public class DBFManager : MonoBehaviour
{
    public static List<DBFLoader> allLoader = new List<DBFLoader>();

    /// <summary>
    /// Expedition activities (free entry, double reward)
    /// </summary>
    public static DBFLoader activityLib = new DBFLoader();

    /// <summary>
    /// Announcements
    /// </summary>
    public static DBFLoader announcementLib = new DBFLoader();

    /// <summary>
    /// Buff effects
    /// </summary>
    public static DBFLoader buffEffectLib = new DBFLoader();

    /// <summary>
    /// Prices of extra friend battles
    /// </summary>
    public static DBFLoader buyFriendBattleLib = new DBFLoader();

    /// <summary>
    /// Challenge opponents
    /// </summary>
    public static DBFLoader challengeNpcLib = new DBFLoader();

    /// <summary>
    /// Challenge stages (school levels)
    /// </summary>
    public static DBFLoader challengeStageLib = new DBFLoader();

    /// <summary>
    /// Game settings
    /// </summary>
    public static DBFLoader configLib = new DBFLoader();

    /// <summary>
    /// Difficulty
    /// </summary>
    public static DBFLoader diffcultLib = new DBFLoader();

    /// <summary>
    /// Extra worker slots
    /// </summary>
    public static DBFLoader extraStoreCellLib = new DBFLoader();

    /// <summary>
    /// Filtered words
    /// </summary>
    public static DBFLoader filteringLib = new DBFLoader();

    /// <summary>
    /// Game rules tab
    /// </summary>
    public static DBFLoader gameRulesLib = new DBFLoader();

    /// <summary>
    /// FAQ tab
    /// </summary>
    public static DBFLoader quesAndAnsLib = new DBFLoader();

    /// <summary>
    /// Terms of use tab
    /// </summary>
    public static DBFLoader termsOfUseLib = new DBFLoader();

    /// <summary>
    /// Worker settings
    /// </summary>
    public static DBFLoader inStoreConfLib = new DBFLoader();

    /// <summary>
    /// Worker companions
    /// </summary>
    public static DBFLoader inStoreRoleLib = new DBFLoader();

    /// <summary>
    /// Invitation rewards
    /// </summary>
    public static DBFLoader invietLib = new DBFLoader();

    /// <summary>
    /// Items: the rows of every item row class in one table
    /// </summary>
    public static DBFLoader itemObjLib = new DBFLoader();

    /// <summary>
    /// Texts
    /// </summary>
    public static DBFLoader languagePackLib = new DBFLoader();

    /// <summary>
    /// Login rewards
    /// </summary>
    public static DBFLoader loginRewardLib = new DBFLoader();

    /// <summary>
    /// NPC battle talk
    /// </summary>
    public static DBFLoader npcTalkLib = new DBFLoader();

    /// <summary>
    /// Questions
    /// </summary>
    public static DBFLoader questionList = new DBFLoader();

    /// <summary>
    /// Question types
    /// </summary>
    public static DBFLoader questionTypeLib = new DBFLoader();

    /// <summary>
    /// Companion settings
    /// </summary>
    public static DBFLoader roleConfigLib = new DBFLoader();

    /// <summary>
    /// Schools
    /// </summary>
    public static DBFLoader schoolLib = new DBFLoader();

    /// <summary>
    /// Leaderboard rewards
    /// </summary>
    public static DBFLoader scoreBordRewardLib = new DBFLoader();

    /// <summary>
    /// Shop
    /// </summary>
    public static DBFLoader shopLib = new DBFLoader();

    /// <summary>
    /// Skills
    /// </summary>
    public static DBFLoader skillLib = new DBFLoader();

    /// <summary>
    /// Skill upgrade index
    /// </summary>
    public static DBFLoader skillUpgradeIdxLib = new DBFLoader();

    /// <summary>
    /// Skill upgrades
    /// </summary>
    public static DBFLoader skillUpgradeLib = new DBFLoader();

    /// <summary>
    /// Companions (NPCs)
    /// </summary>
    public static DBFLoader snatchStageLib = new DBFLoader();

    /// <summary>
    /// Expedition continue costs
    /// </summary>
    public static DBFLoader teamPlayContinueLib = new DBFLoader();

    /// <summary>
    /// Expedition reset costs
    /// </summary>
    public static DBFLoader teamPlayResetLib = new DBFLoader();

    /// <summary>
    /// Expedition stages
    /// </summary>
    public static DBFLoader teamPlayStageLib = new DBFLoader();

    /// <summary>
    /// Expedition shop
    /// </summary>
    public static DBFLoader teamPlayStoreLib = new DBFLoader();

    static DBFManager _instance = null;
    public static DBFManager instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    /// <summary>
    /// Empties every table, then loads each from the bundle in turn.
    /// </summary>
    public IEnumerator LoadData(AssetBundle bundle)
    {
        for (int i = 0; i < allLoader.Count; i++)
        {
            allLoader[i].Clear();
        }

        yield return StartCoroutine(activityLib.Load<AnabasisActivityLib>("AnabasisActivityLib", bundle));
        yield return StartCoroutine(announcementLib.Load<AnnouncementLib>("AnnouncementLib", bundle));
        yield return StartCoroutine(buffEffectLib.Load<BuffEffectLib>("BuffEffectLib", bundle));
        yield return StartCoroutine(buyFriendBattleLib.Load<BuyBattleCountLib>("BuyBattleCountLib", bundle));
        yield return StartCoroutine(challengeNpcLib.Load<ChallengeNpcLib>("ChallengeNpcLib", bundle));
        yield return StartCoroutine(challengeStageLib.Load<ChallengeStageLib>("ChallengeStageLib", bundle));
        yield return StartCoroutine(configLib.Load<ConfigLib>("ConfigLib", bundle));
        yield return StartCoroutine(diffcultLib.Load<DiffcultLib>("DiffcultLib", bundle));
        yield return StartCoroutine(extraStoreCellLib.Load<ExtraStoreCellLib>("ExtraStoreCellLib", bundle));
        yield return StartCoroutine(filteringLib.Load<FilteringLib>("FilteringLib", bundle));
        yield return StartCoroutine(gameRulesLib.Load<GameRulesLib>("GameRulesLib", bundle));
        yield return StartCoroutine(quesAndAnsLib.Load<GameRulesLib>("QuesAndAnsLib", bundle));
        yield return StartCoroutine(termsOfUseLib.Load<GameRulesLib>("TermsOfUseLib", bundle));
        yield return StartCoroutine(inStoreConfLib.Load<InStoreConfLib>("InStoreConfLib", bundle));
        yield return StartCoroutine(inStoreRoleLib.Load<InStoreRoleLib>("InStoreRoleLib", bundle));
        yield return StartCoroutine(invietLib.Load<InvietLib>("InvietLib", bundle));
        yield return StartCoroutine(itemObjLib.Load<ItemBaseData>("ItemBaseData", bundle));
        yield return StartCoroutine(itemObjLib.Load<ItemNpcData>("ItemNpcData", bundle));
        yield return StartCoroutine(itemObjLib.Load<ItemStoneData>("ItemStoneData", bundle));
        yield return StartCoroutine(itemObjLib.Load<ItemRoleValueData>("ItemRoleValueData", bundle));
        yield return StartCoroutine(languagePackLib.Load<LanguagePackLib>("LanguagePackLib", bundle));
        yield return StartCoroutine(loginRewardLib.Load<LoginRewardLib>("LoginRewardLib", bundle));
        yield return StartCoroutine(npcTalkLib.Load<NpcTalkLib>("NpcTalkLib", bundle));
        yield return StartCoroutine(questionList.Load<QuestionLib>("QuestionLib", bundle));
        yield return StartCoroutine(questionTypeLib.Load<QuestionTypeLib>("QuestionTypeLib", bundle));
        yield return StartCoroutine(roleConfigLib.Load<RoleConfigLib>("RoleConfigLib", bundle));
        yield return StartCoroutine(schoolLib.Load<SchoolLib>("SchoolLib", bundle));
        yield return StartCoroutine(scoreBordRewardLib.Load<ScoreBordRewardLib>("ScoreBordRewardLib", bundle));
        yield return StartCoroutine(shopLib.Load<ShopLib>("ShopLib", bundle));
        yield return StartCoroutine(skillLib.Load<SkillLib>("SkillLib", bundle));
        yield return StartCoroutine(skillUpgradeIdxLib.Load<SkillUpgradeIdxLib>("SkillUpgradeIdxLib", bundle));
        yield return StartCoroutine(skillUpgradeLib.Load<SkillUpgradeLib>("SkillUpgradeLib", bundle));
        yield return StartCoroutine(snatchStageLib.Load<SnatchStageLib>("SnatchStageLib", bundle));
        yield return StartCoroutine(teamPlayContinueLib.Load<ContinueStageLib>("ContinueStageLib", bundle));
        yield return StartCoroutine(teamPlayResetLib.Load<ResetAnabasisLib>("ResetAnabasisLib", bundle));
        yield return StartCoroutine(teamPlayStageLib.Load<AnabasisStageLib>("AnabasisStageLib", bundle));
        yield return StartCoroutine(teamPlayStoreLib.Load<AnabasisShopLib>("AnabasisShopLib", bundle));

        Debug.Log("DBFManager: " + allLoader.Count + " tables loaded");
    }
}
