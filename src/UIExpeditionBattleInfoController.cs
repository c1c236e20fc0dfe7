/*
 * Fills in the end-of-battle results panel from a GameInfo, a stage id and an NPC id passed to
 * Open, then sends the player back to the main scene. Open chooses victory or fail music, calls
 * UpdateUI, tells TeamRoomManager the game has ended and may start the expedition tutorial.
 * UpdateUI shows only the reward rows that have something to report, records in _playAnimation
 * which row animations should run, and plays the win, lose or tie banner. PlayNextAnimation then
 * steps through those rows one call at a time, and OnGoHome and OnClickOthers load the main scene.
 */
using Model.DBF;
using BelsaLix.Socket;
using BelsaLix.Socket.Team;
using UnityEngine;

/// <summary>
/// Ui expedition battle info controller.
/// </summary>
public class UIExpeditionBattleInfoController : UIFrameWork.UIController
{   
    /// <summary>
    /// Order of the reward rows, matching the indexes 0 to 3 that UpdateUI uses for _playAnimation
    /// and _infoAnimation.
    /// </summary>
    enum animationObject
    {
        WinTimes,
        Coin,
        Exp,
        SchoolPoint,
    }

    [SerializeField]
    private GameObject _goWin;
    [SerializeField]
    private GameObject _winBG;
    [SerializeField]
    private GameObject _goLose;
    [SerializeField]
    private GameObject _loseAndTieBG;

    [SerializeField]
    private GameObject _goTie;
    [SerializeField]
    private UIButton _btnGoHome;
    [SerializeField]
    private UILabel _lbCoin;
    [SerializeField]
    private UILabel _lbExp;
    [SerializeField]
    private UILabel _lbSchoolPoint;
    [SerializeField]
    private UILabel _lbWinTimes;
    [SerializeField]
    private UILabel _lbName1P;
    [SerializeField]
    private UILabel _lbName2P;
    [SerializeField]
    private GameObject _goCoin;
    [SerializeField]
    private GameObject _goExp;
    [SerializeField]
    private GameObject _goContri;
    [SerializeField]
    private GameObject _goWinTime;
    [SerializeField]
    private GameObject _go1P;
    [SerializeField]
    private GameObject _go2P;

    [SerializeField]
    private UITable _tableBtn = null;
    [SerializeField]
    private UITable _tableInfo = null;

    /// <summary>
    /// One row animation per reward in enum order. PlayNextAnimation bounds-checks against this
    /// array's length but also indexes _playAnimation, so the inspector array must not be longer
    /// than four.
    /// </summary>
    [SerializeField]
    private UIPlayAnimation[] _infoAnimation = new UIPlayAnimation[4];
    /// <summary>
    /// Set by UpdateUI; true marks a row that is shown and whose animation should play.
    /// </summary>
    bool[] _playAnimation = new bool[4];

    /// <summary>
    /// Cursor into the row animations, reset to 0 by UpdateUI and advanced by PlayNextAnimation.
    /// </summary>
    private int _aniIndex = 0;

    private UIExpeditionBattleController.GameInfo _info = null;

    private int _stageID = -1;
    private int _npcID = -1;

    private static UIExpeditionBattleInfoController _instance = null;
    public static UIExpeditionBattleInfoController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = UIManager.instance.GetUI<UIExpeditionBattleInfoController>();
            }

            return _instance;
        }
    }
    
    /// <summary>
    /// values must hold the GameInfo, then the stage id and the NPC id as boxed ints. A wrongly
    /// typed id throws at the cast, and a null GameInfo throws at the winSide check.
    /// </summary>
    public override void Open(params object[] values)
    {
        base.Open();

        _info = values[0] as UIExpeditionBattleController.GameInfo;
        _stageID = (int)values[1];
        _npcID = (int)values[2];

        // winSide 1 is the player's win; 0 (lose) and 2 (tie) both get the fail music.
        if (_info.winSide == 1)
        {
            SoundManager.instance.PlayBGM(SoundManager.BGM.Victory);
        }
        else
        {
            SoundManager.instance.PlayBGM(SoundManager.BGM.Fail);
        }

		UpdateUI ();
        TeamRoomManager.instance.GameEnd();
		
		// Starts the expedition tutorial only while its flag is still unset.
		if(!Character.ins.tutorialFlag.GetFlag(Character.TutoralFlag.Expedition_Tutoral))
		{
			TutorialManager.instance.LoadTutoral(Character.TutoralFlag.Expedition_Tutoral,1);
		}

     }

    void UpdateUI()
    {
        ChangeIconAndName();


        // Counts the visible reward rows so the info table's spacing can be chosen.
        int shownRows = 0;

		// The streak row needs a win with winTimes above one, so a first win or any loss hides it.
		NGUITools.SetActiveSelf(_goWinTime, (_info.winSide == 1 && _info.winTimes > 1) );
        _playAnimation[0] = _info.winSide == 1 && _info.winTimes > 1;
        _lbWinTimes.text = _info.winTimes.ToString();
        shownRows += (_info.winSide == 1 && _info.winTimes > 1) ? 1 : 0;
        
        NGUITools.SetActiveSelf(_goCoin, (_info.winCoin > 0 || _info.costCoin > 0));
        _playAnimation[1] = _info.winCoin > 0 || _info.costCoin > 0;
        // On a win the label shows the gain (winCoin 50 gives "+50"); otherwise it shows costCoin
        // as a loss ("-20") in a reddish tint.
        _lbCoin.text = _info.winSide == 1 ? "+" + _info.winCoin : "-"+_info.costCoin;
        _lbCoin.color = _info.winSide == 1 ? new Color(1f, 1f, 1f) : new Color(1f, 0.60784314f, 0.55686275f);        
        shownRows += (_info.winCoin > 0 || _info.costCoin > 0) ? 1 : 0;

        NGUITools.SetActiveSelf(_goExp, (_info.exp > 0));
        _playAnimation[2] = _info.exp > 0;
        _lbExp.text = "+"+_info.exp.ToString();
        shownRows += _info.exp > 0 ? 1 : 0;

        NGUITools.SetActiveSelf(_goContri, (_info.schoolPoint > 0));
        _playAnimation[3] = _info.schoolPoint > 0;
        _lbSchoolPoint.text = "+" + _info.schoolPoint;
        shownRows += _info.schoolPoint > 0 ? 1 : 0;

        NGUITools.SetActiveSelf(_goWin, _info.winSide == 1);
        NGUITools.SetActiveSelf(_winBG, _info.winSide == 1);
        NGUITools.SetActiveSelf(_goTie, _info.winSide == 2);
        NGUITools.SetActiveSelf(_goLose, _info.winSide == 0);
        NGUITools.SetActiveSelf(_loseAndTieBG, _info.winSide != 1);

        // Fewer rows get wider spacing: three or fewer use 10, and all four use 5.
        _tableInfo.padding.y = (shownRows <= 3) ? 10 : (shownRows == 4) ? 5 : -2;

        _aniIndex = 0;

        // winSide activates at most one banner, so at most one of these plays.
        if (_goLose.activeSelf)
            _goLose.GetComponent<UIPlayAnimation>().Play(true);
        if (_goWin.activeSelf)
            _goWin.GetComponent<UIPlayAnimation>().Play(true);
        if (_goTie.activeSelf)
            _goTie.GetComponent<UIPlayAnimation>().Play(true);

        // Repositions both tables after the visibility changes so their layout follows the rows
        // now shown.
        _tableBtn.Reposition();
        _tableInfo.Reposition();
    }

    public override void Close()
    {
        base.Close();
    }

    /// <summary>
    /// Advances an active tutorial first, then shows loading and the scene-change object before
    /// loading the main scene.
    /// </summary>
    public void OnGoHome()
    {
        if (TutorialManager.instance.isActive)
        {
            TutorialManager.instance.NextFrame();
        }

        LoadingManager.instance.SetLoading(true);
        NGUITools.SetActiveSelf(GameMain_BattleExpedition.instance.changeScene, true);
        SceneLoader.ins.LoadLevel(Scenes.Main);
    }

    public void OnTweenEnd()
    {
        _btnGoHome.enabled = true;
    }
    /// <summary>
    /// Player slot gets the short player name and a model named from the NPC record's first act;
    /// opponent slot gets the stage boss's name and clothing model. Each slot's children are
    /// destroyed before the new model is added.
    /// </summary>
    private void ChangeIconAndName()
    {
        SnatchStageLib stage = DBFManager.snatchStageLib.Data(_npcID) as SnatchStageLib;

        if (stage != null)
        {
            _lbName1P.text = Character.ins.shortPlayName;
            for (int i = 0; i < _go1P.transform.childCount; i++)
            {
                NGUITools.DestroyImmediate(_go1P.transform.GetChild(i));
            }
            string animation = "NpcPrefabs/" + stage.GetNpcAct(0) + "_Ani";
            GameObject go1p = AssetsManager.instance.GetAsset(animation) as GameObject;
            NGUITools.AddChild(_go1P, go1p);
        }

        AnabasisStageLib tp = DBFManager.teamPlayStageLib.Data(_stageID) as AnabasisStageLib;
        if (tp != null)
        {
            _lbName2P.text = tp.Boss.NPCName;

            for (int i = 0; i < _go2P.transform.childCount; i++)
            {
                NGUITools.Destroy(_go2P.transform.GetChild(i));
            }
            string animation = "NpcPrefabs/" + tp.Boss.Clothing + "_ani";
            GameObject go2p = AssetsManager.instance.GetAsset(animation) as GameObject;
            NGUITools.AddChild(_go2P, go2p);            
        }

        // The player's animator gets 8 on a win, the opponent's gets 8 on a loss, and all other
        // cases get 9, so a tie gives both 9. Each slot needs an Animator, or SetInteger throws.
        _go1P.GetComponentInChildren<Animator>().SetInteger("status", (_info.winSide == 1) ? 8 : 9);
        _go2P.GetComponentInChildren<Animator>().SetInteger("status", (_info.winSide == 0) ? 8 : 9);
    }

    /// <summary>
    /// Maps a stone act "1" to "6" to a fixed colour; any other string returns the default Color
    /// with all components zero.
    /// </summary>
    Color GetColor(string stoneAct)
    {
        Color color = new Color() ;
        switch (stoneAct)
        {
            case "1":
                color = new Color(191f / 255f, 57f / 255f, 4f / 255f);
                break;
            case "2":
                color = new Color(233f / 255f, 151f / 255f, 33f / 255f);
                break;
            case "3":
                color = new Color(251f / 255f, 219f / 255f, 3f / 255f);
                break;
            case "4":
                color = new Color(108f / 255f, 172f / 255f, 34f / 255f);
                break;
            case "5":
                color = new Color(34f / 255f, 102f / 255f, 172f / 255f);
                break;
            case "6":
                color = new Color(101f / 255f, 43f / 255f, 179f / 255f);
                break;
        }
        return color;
    }

    /// <summary>
    /// Each call plays at most one row animation, skipping hidden rows by recursing and doing
    /// nothing once past the last row. For example, with only coin and exp shown, the first call
    /// skips 0 and plays 1, the second plays 2, and the third skips 3 and returns.
    /// </summary>
    public void PlayNextAnimation()
    {
        if (_aniIndex >= _infoAnimation.Length || _aniIndex < 0)
        {
            return;
        }

        if (_playAnimation[_aniIndex])
            _infoAnimation[_aniIndex++].PlayForward();
        else
        {
            _aniIndex++;
            PlayNextAnimation();
        }
    }

    public void OnBtnClick()
    {
        SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton);
    }
    
    /// <summary>
    /// Sets backToMode to Stage for personal expeditions or Menu for team ones, leaving it
    /// unchanged for other types, then goes home through OnGoHome.
    /// </summary>
    public void OnClickOthers()
    {
        switch(Character.ins.expeditionInfo.type)
        {
            case Character.ExpeditionType.Personal:
                Character.ins.backToMode = UIExpeditionController.Mode.Stage;
                break;
            case Character.ExpeditionType.Team:
                Character.ins.backToMode = UIExpeditionController.Mode.Menu;
                break;
        }

        OnGoHome();
    }
}
