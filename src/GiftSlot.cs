/*
 * Shows one invite-count reward tier from InvietLib and lets the player claim it. SetData picks
 * the reward item and amount, using FirstReward while the tier's firstReward flag is false.
 * UpdateUI compares inviteLogin against RequestNum to drive the progress text, claim sprite and
 * button state, and compares inviteTotal against RequestNum to lock or unlock the row. OnBtnClick
 * checks inventory room, records the tier on UIFriendController and sends the claim request.
 */
using UnityEngine;
using Model.DBF;

public class GiftSlot : MonoBehaviour
{
    private InvietLib _data;

    [SerializeField]
    private UILabel _lbTitle;

    [SerializeField]
    private UILabel _lbNumOfPeolple;

    [SerializeField]
    private UILabel _lbMax;

    [SerializeField]
    private UISprite _uiGet;

    [SerializeField]
    private UISprite _uiBG;

	[SerializeField]
	private UIButton _btnHp;

	[SerializeField]
	private UILabel _lbHpValue;

    [SerializeField]
    private UILabel _lbLock;

    [SerializeField]
    private GameObject _goUnLock;

    [SerializeField]
    private GameObject _goLock;

    private int _itemID;

    private int _value;

    public void SetData(InvietLib data)
    {
        _data = data; 
        // GUID is used as a 1-based index, so GUID 1 reads firstReward[0]; a true flag switches to
        // the regular ItemID and Value.
        _itemID = Character.ins.firstReward[_data.GUID-1] == true ? _data.ItemID : _data.FirstReward.ItemID;
        _value = Character.ins.firstReward[_data.GUID-1] == true ? _data.Value : _data.FirstReward.Value;
        UpdateUI();
    }

    private void UpdateUI()
    {
        _lbTitle.text = _data.Name;

        int _count = Character.ins.inviteLogin;

        int _totalCount = Character.ins.inviteTotal;
        _lbNumOfPeolple.text = _count + "/" + _data.RequestNum;
        NGUITools.SetActiveSelf(_lbNumOfPeolple.gameObject, _count<_data.RequestNum);
        NGUITools.SetActiveSelf(_lbMax.gameObject, _count>=_data.RequestNum);
        // Three sprites cover three states: below RequestNum, reached but unclaimed, and already
        // claimed according to inviteReward.
        _uiGet.spriteName = _count < _data.RequestNum ? 
            "Friend017" : Character.ins.inviteReward[_data.GUID-1] ? "Friend016" : "Friend014";
        _uiGet.MakePixelPerfect();

        _lbHpValue.effectColor = Character.ins.inviteReward[_data.GUID-1] ? 
            new Color(0.28235295f, 0.28235295f, 0.28235295f, 1) : new Color(0.41568628f, 0.11764706f, 0.101960786f, 1);
        
		string _Act = (DBFManager.itemObjLib.Data (_itemID) as ItemBaseData).Act;
		string _actName = string.Format ("gift_{0}_{1}", _Act, "{0}");
		_lbHpValue.text = "x" + _value;
        _btnHp.normalSprite = string.Format (_actName, 1);
        _btnHp.disabledSprite = string.Format(_actName, (_count >= _data.RequestNum ? 2 : 1));
        // The button is claimable only once inviteLogin reaches RequestNum and the tier is not yet
        // claimed; e.g. 3 of 5 leaves it disabled.
        _btnHp.isEnabled = (_count >= _data.RequestNum && !Character.ins.inviteReward[_data.GUID-1]);


        _lbLock.text = _data.RequestNum.ToString();
        // Locking uses inviteTotal rather than inviteLogin, so a row can show as unlocked while
        // its claim button stays disabled.
        NGUITools.SetActiveSelf (_goLock, _data.RequestNum > _totalCount);
        NGUITools.SetActiveSelf (_goUnLock, _data.RequestNum <= _totalCount);

        _uiBG.color = _data.RequestNum > _totalCount ? new Color (1, 1, 1, 0.6f) : new Color (1, 1, 1, 1);
        _lbTitle.color = _uiBG.color;
    }

    public void OnBtnClick()
    {
        SoundManager.instance.PlayEventSound(SoundManager.Event.GameButton, true);
		// If the item cannot be added, the player sees string 957 and no reward request is sent.
		if (!Character.CheckAddItem(_itemID, _value)) {
			UIDialogController.instance.OpenTween(UIDialogController.DialogType.OK, StrUtil.instance.Get(957));
            return;
        }

        UIFriendController.instance.GiftId = _data.GUID;
        BelsaLix.NetworkLib.instance.SendInviteReward(Character.ins.uid, _data.GUID);
    }
}
