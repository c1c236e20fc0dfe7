/*
 * Shows one character that can be assigned to work, using Character.GetNpc to tell owned
 * characters from unowned ones. UpdateUI fills in the buff, name, portrait and level. For unowned
 * characters it disables the toggle and button and halves the alpha. It finishes by calling
 * SetStatic, which the list can also call directly to refresh only the selection look when the
 * selection or the maximum state changes.
 */
using UnityEngine;
using Model.DBF;

public class NpcWorkingSlot : MonoBehaviour 
{
	private SnatchStageLib _data;
	private bool _isSelect;
    private bool _isMax;

    [SerializeField]
    private UIWidget _main;

    [SerializeField]
    private UILabel _lbName;
    
    [SerializeField]
    private UILabel _lbLv;
    
    [SerializeField]
    private UILabel _lbLvMax;
    
    [SerializeField]
    private UILabel _lbCoinBuff;
    
    [SerializeField]
    private UILabel _lbScoreBuff;
    
    [SerializeField]
    private UISprite _uiNpc;
    
    [SerializeField]
    private UISprite _uiTogLabel;
    
    [SerializeField]
    private UIToggle _tog;
    
    [SerializeField]
    private UISprite _uiSelect;
    
    [SerializeField]
    private UISprite _uiBG;
    
    [SerializeField]
    private UISprite _uiColorBG;
    
    [SerializeField]
    private UISprite _uiInf;
    
    [SerializeField]
    private GameObject _goIsSelect;
    
    [SerializeField]
    private GameObject _goNotSelect;
    
	public void SetData(SnatchStageLib data, bool isSelect, bool isMax)
	{
		_data = data;
		_isSelect = isSelect;
		_isMax = isMax;
		UpdateUI ();
	}

	private void UpdateUI()
	{
        // A null result means the player does not own this character.
        Character.NpcInfo _npcData = Character.GetNpc(_data.GUID);

        if(_npcData != null)
        {
            /// Role資料庫 - 角色分配Buff
            ///
            InStoreRoleLib _buffData = DBFManager.inStoreRoleLib.Data(_npcData.lv) as InStoreRoleLib;
            
            // With no buff row for the character's level, the buff labels stay as they were.
            if(_buffData != null)
            {
                _lbCoinBuff.text = _buffData.CoinBuff + " %";
                _lbScoreBuff.text = _buffData.ScoreBuff + " %";
            }
        }
        
		_lbName.text = _data.NAME;
        
		// Unowned characters get the level-0 portrait.
		_uiNpc.spriteName = _data.GetNpcHeadAct (_npcData == null ? 0 : _npcData.lv);
		_uiNpc.MakePixelPerfect ();
        // String 356 is shown for unowned characters; 357 is formatted with the owned level.
        _lbLv.text = (_npcData == null) ? StrUtil.instance.Get (356) : string.Format (StrUtil.instance.Get (357), _npcData.lv);
        
        // Role資料庫 - 角色上限等級
        //
        ConfigLib _configData = DBFManager.configLib.Data(1) as ConfigLib;
        
        _lbLvMax.text = "/" + _configData.RoleMaxLv;

        _tog.enabled = (_npcData != null);
		_tog.value = _isSelect;

		_main.GetComponent<UIButton>().enabled = (_npcData != null);
		_main.alpha = (_npcData == null) ? 0.5f : 1f;

        SetStatic(_isSelect, _isMax);
	}

	public void SetStatic(bool isSelect, bool isMax)
    {
        _isSelect = isSelect;
        _isMax = isMax;
        
        // _isMax swaps the toggle label sprite here. Further down, it also halves the check mark's
        // alpha on rows that are not selected, while selected rows stay at full alpha.
        _uiTogLabel.spriteName = _isMax ? "InStore011" : "InStore006";
        
        /// 選擇 條件動畫
        ///
        NGUITools.SetActiveSelf (_goIsSelect, _isSelect);
        NGUITools.SetActiveSelf (_goNotSelect, !_isSelect);
        
        // Selected and unselected rows tween _uiInf and _uiColorBG to their own colours over 0.2
        // seconds rather than switching at once.
        if (_isSelect) 
        {
            _uiBG.spriteName = "InStore015";
            
            Color _color = new Color(139.0f / 255.0f, 82.0f / 255.0f, 41.0f / 255.0f, 1.0f);
            TweenColor.Begin (_uiInf.gameObject, 0.2f, _color);
            
            _color = new Color(159.0f / 255.0f, 65.0f / 255.0f, 35.0f / 255.0f, 1.0f);
            TweenColor.Begin (_uiColorBG.gameObject, 0.2f, _color);
        }
        else
        {
            _uiBG.spriteName = "Infor016";
            
            Color _color = new Color(71.0f / 255.0f, 69.0f / 255.0f, 61.0f / 255.0f, 1.0f);
            TweenColor.Begin (_uiInf.gameObject, 0.2f, _color);
            
            _color = new Color(55.0f / 255.0f, 60.0f / 255.0f, 70.0f / 255.0f, 1.0f);
            TweenColor.Begin (_uiColorBG.gameObject, 0.2f, _color);
        }
        
        /// 勾勾是否轉暗
        ///
        _uiSelect.alpha = (_isMax && !_isSelect) ? 0.5f : 1.0f;

    }
}
