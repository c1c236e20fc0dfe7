/*
 * Runs the recruitment draw screen. LotteryOneTime and LotteryCharacter check the draw cost and
 * deduct it from the local inventory, show the loading overlay and send the draw request; when the
 * player lacks the item they open the top-up dialog instead. OnGet applies a draw result to local
 * state, while ShowGetNpc and ShowGetStone only display one. All three set _outputMode and _max,
 * and UpdateUI reads these to pick the panel, the NPC model and the stone or item art before it
 * plays the open tween. OnTweenEnd releases the back key of UIChangeNpcController and closes the
 * screen.
 */
using UnityEngine;
using System;
using UIFrameWork;
using BelsaLix;

public class UILotteryController : UIController
{
    /// <summary>
    /// Its values 0 and 1 index _uiNpc and _npcName, so the order must match those two-element
    /// arrays.
    /// </summary>
    private enum _Mode : int
    {
        npc,
        npcAndStone
    }

    /// <summary>
    /// Parsed from OnGet's state string; only stone gets its own branch, and newNpc and oldNpc are
    /// handled alike.
    /// </summary>
    private enum _state : int
    {
        newNpc = 1,
        oldNpc = 2,
        stone = 3
    }

    private static UILotteryController _instance = null;
    public static UILotteryController instance
    {
        get
        {
            if (_instance == null)
                _instance = UIManager.instance.GetUI<UILotteryController>();
            return _instance;
        }
    }

    [SerializeField]
    private UISprite _stone;
    [SerializeField]
    private UILabel _maxMoney1;
    [SerializeField]
    private UISprite _maxItem1;
    [SerializeField]
    private UILabel _maxMoney2;
    [SerializeField]
    private UISprite _maxItem2;
    [SerializeField]
    private UISprite _stoneLight;
    [SerializeField]
    private UnityEngine.GameObject[] _uiNpc = new UnityEngine.GameObject[2];
    [SerializeField]
    private UILabel[] _npcName = new UILabel[2];
    [SerializeField]
    private UnityEngine.GameObject _mode1;
    [SerializeField]
    private UnityEngine.GameObject _mode2;
    [SerializeField]
    private UnityEngine.GameObject _lvMax1;
    [SerializeField]
    private UnityEngine.GameObject _lvMax2;

    // 派國王進來顯示的模式
    private _Mode _outputMode;
    /// <summary>
    /// Set by OnGet when the drawn item's record is an ItemRoleValueData; ShowGetNpc and
    /// ShowGetStone clear it. It turns on the level-max badge, the item icon and the count.
    /// </summary>
    private bool _max;

    private UIPlayTween _openTween;

    public override void Open(params object[] values)
    {
        base.Open();
    }

    public override void Close()
    {
        base.Close();
    }

    public void OnTweenEnd() {
        UIChangeNpcController.instance.UnLockBackKeyBinding();
        Close();
    }

    /// <summary>
    /// The single-draw cost (lotteryRole.Value of lotteryRole.ItemID) is removed locally before
    /// draw type 0 is sent.
    /// </summary>
    public void LotteryOneTime() {
        Model.DBF.ConfigLib _configLib = DBFManager.configLib.Data(1) as Model.DBF.ConfigLib;
        if (Character.CheckDelItem(_configLib.lotteryRole.ItemID, _configLib.lotteryRole.Value)) {
            LoadingManager.instance.SetLoading(true);
            Character.DelItem(_configLib.lotteryRole.ItemID, _configLib.lotteryRole.Value);
            NetworkLib.instance.SendLottery(Character.ins.uid, 0);
        }
        else {
            Model.DBF.ItemBaseData itemData = DBFManager.itemObjLib.Data(_configLib.lotteryRole.ItemID) as Model.DBF.ItemBaseData;
            string dialogText = string.Format(StrUtil.instance.Get(100001), itemData.Name);
            if (!string.IsNullOrEmpty(dialogText)) {
                UICashFlowDialogController.instance.OpenTween(dialogText, 0, _configLib.lotteryRole.Value);
                return;
            }
        }
    }

    /// <summary>
    /// Same flow as LotteryOneTime, but it charges DirectPrice and sends draw type 1.
    /// </summary>
    public void LotteryCharacter() {
        Model.DBF.ConfigLib _configLib = DBFManager.configLib.Data(1) as Model.DBF.ConfigLib;
        if (Character.CheckDelItem(_configLib.lotteryRole.ItemID, _configLib.lotteryRole.DirectPrice)) {
            LoadingManager.instance.SetLoading(true);
            Character.DelItem(_configLib.lotteryRole.ItemID, _configLib.lotteryRole.DirectPrice);
            NetworkLib.instance.SendLottery(Character.ins.uid, 1);
        }
        else {
            Model.DBF.ItemBaseData itemData = DBFManager.itemObjLib.Data(_configLib.lotteryRole.ItemID) as Model.DBF.ItemBaseData;
            string dialogText = string.Format(StrUtil.instance.Get(100001), itemData.Name);
            if (!string.IsNullOrEmpty(dialogText)) {
                UICashFlowDialogController.instance.OpenTween(dialogText, 0, _configLib.lotteryRole.DirectPrice);
                return;
            }
        }
    }

    public void OnGet(string state, int npcId, int item, int num) {
        // The state arrives as a numeric string, so "3" maps to stone; a string that is not
        // numeric makes Convert.ToInt32 throw.
        _state nowState = (_state)Convert.ToInt32(state);
        if (nowState != _state.stone) {
            SoundManager.instance.PlayEventSound(30, true);
            // A character result raises that NPC's level on the client and selects the
            // character-only panel.
            Character.NpcLevelUPClient(npcId);
            _outputMode = _Mode.npc;
        }
        else {
            SoundManager.instance.PlayEventSound(2, true);
            // A stone result grants num of item locally and selects the panel that shows both
            // character and stone.
            Character.GiveItem(item, num);
            _outputMode = _Mode.npcAndStone;
        }

        Model.DBF.ItemBaseData itembase = DBFManager.itemObjLib.Data(item) as Model.DBF.ItemBaseData;
        // _max depends only on the item's record type, whichever branch ran.
        _max = itembase is Model.DBF.ItemRoleValueData;

        UpdateUI(npcId, item, num);

        if (TutorialManager.instance.isActive)
            MouseLocker.instance.SetMouseLock(false);
    }

    /// <summary>
    /// Displays a character without changing inventory or levels, with _max forced off.
    /// </summary>
    public void ShowGetNpc(int npcID)
    {
        SoundManager.instance.PlayEventSound(30, true);
        _outputMode = _Mode.npc;
        _max = false;
        UpdateUI(npcID, 0, 0);
    }

    /// <summary>
    /// Displays a character with a stone without granting anything, with _max off and no count.
    /// </summary>
    public void ShowGetStone(int npcID, int stoneID)
    {
        SoundManager.instance.PlayEventSound(2, true);
        _outputMode = _Mode.npcAndStone;
        _max = false;
        UpdateUI(npcID, stoneID, 0);
    }

    /// <summary>
    /// When npcId has a SnatchStageLib record, the model already in the holder for the current mode
    /// is destroyed and a new one is added from the prefab path, so npcId 7 loads
    /// NpcPrefabs/Npc007.
    /// </summary>
    private void UpdateUI(int npcId, int item, int num)
    {
        Model.DBF.SnatchStageLib lib = DBFManager.snatchStageLib.Data(npcId) as Model.DBF.SnatchStageLib;
        if (lib != null)
        {
            if (_uiNpc[(int)_outputMode].transform.childCount > 0)
                NGUITools.Destroy(_uiNpc[(int)_outputMode].transform.GetChild(0).gameObject);

            string resourcePath = string.Format("NpcPrefabs/Npc{0:000}", npcId);
            UnityEngine.GameObject npc = AssetsManager.instance.GetAsset(resourcePath) as UnityEngine.GameObject;
            NGUITools.AddChild(_uiNpc[(int)_outputMode], npc);

            _npcName[(int)_outputMode].text = lib.NAME;
        }

         if (_outputMode == _Mode.npc)
        {
            // In character-only mode the item icon and count are filled only when _max is set.
            _lvMax1.SetActive(_max);
            if (_max)
            {
                Model.DBF.ItemBaseData itemData = DBFManager.itemObjLib.Data(item) as Model.DBF.ItemBaseData;

                if (itemData != null)
                {
                    _maxItem1.spriteName = itemData.Act;
                    _maxMoney1.text = num + string.Empty;
                }
            }
            _mode1.SetActive(true);
            _mode2.SetActive(false);
        }
        else
        {
            _lvMax2.SetActive(_max);

            Model.DBF.ItemBaseData itemData;
            if (_max)
            {
                itemData = DBFManager.itemObjLib.Data(item) as Model.DBF.ItemBaseData;

                if (itemData != null)
                {
                    _maxItem2.spriteName = itemData.Act;
                    _maxMoney2.text = num + string.Empty;
                }

                // 最高招募費用則取個人獎勵石的資料
                int _randomItemId = 100000 + (npcId - 1) * 6 + UnityEngine.Random.Range(1, 7);

                // With _max the stone art comes from a random id in the NPC's block of six.
                // Integer Random.Range(1, 7) returns 1 to 6, so npcId 3 gives an id from 100013 to
                // 100018.
                itemData = DBFManager.itemObjLib.Data(_randomItemId) as Model.DBF.ItemBaseData;
            }
            else
                itemData = DBFManager.itemObjLib.Data(item) as Model.DBF.ItemBaseData;

            if (itemData != null)
            {
                // Act must hold a '/' with the stone key after it, and that key sets both the
                // sprite and the glow colour; without a '/', split[1] throws.
                string[] split = itemData.Act.Split('/');
                _stone.spriteName = "Recruit_Stone_" + split[1];

                _stoneLight.color = StoneColor(split[1]);
            }

            _mode1.SetActive(false);
            _mode2.SetActive(true);
        }

        // Marks the NPC change screen for a refresh before the result tween plays.
        UIChangeNpcController.instance.dirty = true;
        OpenTween();
    }

    /// <summary>
    /// Maps the stone keys "1" to "6" to half-transparent glow colours; any other key gets new
    /// Color(), which is fully transparent black.
    /// </summary>
    private Color StoneColor(string stoneName) {
        Color color = new Color();
        switch (stoneName) {
            case "1":
                color = new Color(248f / 255, 80f / 255, 72f / 255, 0.5f);
                return color;
            case "2":
                color = new Color(242f / 255, 134f / 255, 29f / 255, 0.5f);
                return color;
            case "3":
                color = new Color(230f / 255, 198f / 255, 23f / 255, 0.5f);
                return color;
            case "4":
                color = new Color(85f / 255, 172f / 255, 42f / 255, 0.5f);
                return color;
            case "5":
                color = new Color(122f / 255, 163f / 255, 245f / 255, 0.5f);
                return color;
            case "6":
                color = new Color(196f / 255, 132f / 255, 236f / 255, 0.5f);
                return color;
            default:
                return color;
        }
    }

    public void OnBtnClick()
    {
        // Starts the tutorial step while tutorial flag 5 is unset, then plays the clicked button's
        // animation forward.
        if(!Character.ins.tutorialFlag.GetFlag(5)) TutorialManager.instance.LoadTutoral(6, 2);

        SoundManager.instance.PlayEventSound(EventSource.button_sound_check, true);
        UIButton.current.GetComponent<UIPlayAnimation>().Play(true, false);
    }
}
